/*
 * Modal WPF dialog that asks the user for one field-strength reading, entered as a number plus
 * unit text, along with a free-text range. Callers prefill the boxes through FieldStrenghtvalue
 * and RangeValue and call ShowDialog. When it returns, they read IsCanceled and, if it is false,
 * read the same two properties back. ValidateInput runs on focus loss and on Enter; it parses the
 * boxes into those properties and records whether OK may close the dialog.
 */
using System.Windows;
using System.Windows.Input;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ManualFieldProbe
{
	/// <summary>
	/// Логика взаимодействия для InputDialog.xaml
	/// </summary>
	public partial class InputDialog : Window
	{
		private bool _isInputValid = false;
		/// <summary>
		/// Starts true, so closing by Cancel or the window frame reports a cancel; only an accepted
		/// OK clears it.
		/// </summary>
		private bool _isCanceled = true;

		public InputDialog()
		{
			InitializeComponent();
		}

		public bool IsCanceled
				{
			get { return _isCanceled; }
				}

		private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
		{
			// OK closes only when the most recent ValidateInput succeeded; otherwise the dialog
			// stays open behind an error box.
			if (_isInputValid)
			{
				_isCanceled = false;
				this.Close();
				return;
			}

			MessageBox.Show("Invalid input", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private FieldStrengthMagnitude _fieldStrenghtvalue;
		public FieldStrengthMagnitude FieldStrenghtvalue
		{
			set
			{
				this._fieldStrenghtvalue = value;
				// Compared as object so any overloaded equality operator on the type is bypassed;
				// a null value clears both boxes.
				if ((object)value == null)
				{
					FieldstrengthValueInputControl.Text = "";
					FieldstrengthUnitInputControl.Text = "";
					return;
				}

				FieldstrengthValueInputControl.Text = this._fieldStrenghtvalue.Value.ToString();
				FieldstrengthUnitInputControl.Text = this._fieldStrenghtvalue.UnitString;
			}
			get { return this._fieldStrenghtvalue; }
		}

		private string _rangeValue;
		public string RangeValue
		{
			set
			{
				this._rangeValue = value;
				if (value == null)
				{
					RangeInputControl.Text = "";
					return;
				}

				RangeInputControl.Text = value;
			}
			get { return this._rangeValue; }
		}

		/// <summary>
		/// Puts focus on the value box first, then blocks in the base modal loop until the dialog
		/// closes.
		/// </summary>
		public void ShowDialog()
		{
			this.FieldstrengthValueInputControl.Focus();

			base.ShowDialog();
		}

		private void TextBox_OnKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Enter validates first so the OK handler sees a fresh result for the current
				// text.
				if (ValidateInput())
					ButtonOk_OnClick(null, null);
			}
		}

		private void InputControl_OnLostFocus(object sender, RoutedEventArgs e)
		{
			this.ValidateInput();
		}

		public bool ValidateInput()
		{
			bool valid = false;
			try
			{
				// Value and unit text are joined, e.g. "5" and "V/m" give "5V/m", and parsed by
				// the constructor; any exception marks the input invalid and leaves the previous
				// value in place.
				_fieldStrenghtvalue = new FieldStrengthMagnitude(FieldstrengthValueInputControl.Text + FieldstrengthUnitInputControl.Text);
				valid = true;
			}
			catch
			{
				valid = false;
			}
			// The range text is taken as typed, whether or not the field strength parsed.
			_rangeValue = RangeInputControl.Text;
			_isInputValid = valid;
			return valid;
		}
	}
}
