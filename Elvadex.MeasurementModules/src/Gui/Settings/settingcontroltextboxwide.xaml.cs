/*
 * A WPF control that shows one device parameter as a label and a wide text box, and writes edits
 * back to it. Assigning Parameter fills in the label, text, range tooltip and enabled state.
 * ValidateInput passes the typed text to the parameter, then shows the parameter's own string form
 * of the value, or an error label if the parameter rejects the text. Validation runs when the box
 * loses focus or Return is released, so Parameter must be set before the user can edit.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public partial class SettingControlTextBoxWide : UserControl
    {
        private IDeviceParameter _Parameter;
        private readonly bool AllowInvalidChars;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingControlTextBoxWide()
        {
            InitializeComponent();
            AllowInvalidChars = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created the label and
        /// input box before the Parameter setter writes to them.
        /// </summary>
        public SettingControlTextBoxWide(IDeviceParameter parameter) : this()
        {
            Parameter = parameter;
        }

        public IDeviceParameter Parameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Parameter; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Parameter = value;
                // A null parameter is stored, but the label and text from any earlier parameter
                // stay on screen.
                if (null == _Parameter)
                    return;

                LabelControl.Content = _Parameter.Name;
                InputControl.Text = _Parameter.ValueAsString;

                if (!string.IsNullOrEmpty(_Parameter.RangeString))
                    InputControl.ToolTip = _Parameter.Name + ": " + _Parameter.RangeString;

                // Parameters that cannot take a custom value are shown as a disabled, read-only
                // box.
                InputControl.IsEnabled = value.CanHaveCustomValue;
                
                if (value is StringParameter)
                {
                    // Only string parameters that allow multiline values accept Return as a
                    // newline and wrap their text; other parameters keep the box's XAML settings.
                    if (((StringParameter)value).AllowMultilineValue)
                    {
                        InputControl.AcceptsReturn = true;
                        InputControl.TextWrapping = TextWrapping.Wrap;
                    }
                }
            }
        }

        public string Label
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return LabelControl.Content == null ? null : LabelControl.Content.ToString(); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { LabelControl.Content = value; }
        }

        public bool IsEditable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return InputControl.IsEnabled; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { InputControl.IsEnabled = value; }
        }

        /// <summary>
        /// IsEnabled and IsEditable both switch only the input box, so the label keeps its look.
        /// </summary>
        public bool IsEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return InputControl.IsEnabled; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { InputControl.IsEnabled = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ValidateInput()
        {
            if (!AllowInvalidChars && string.IsNullOrEmpty(InputControl.Text))
            {
                ErrorLabel.Content = "Enter value";
                ErrorLabel.Visibility = Visibility.Visible;
                return;
            }
            else
                ErrorLabel.Visibility = Visibility.Collapsed;

            try
            {
                // Reading the value back shows the text in the form the parameter itself produces
                // from it.
                _Parameter.ValueAsString = InputControl.Text;
                InputControl.Text = _Parameter.ValueAsString;
            }
            catch (ArgumentOutOfRangeException)
            {
                ErrorLabel.Content = "Out of range";
                ErrorLabel.Visibility = Visibility.Visible;
            }
            catch (ArgumentException)
            {
                ErrorLabel.Content = "Invalid value";
                ErrorLabel.Visibility = Visibility.Visible;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InputControl_LostFocus(object o, RoutedEventArgs x)
        {
            ValidateInput();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InputControl_KeyUp(object o, KeyEventArgs x)
        {
            // Reacts only to the Return key, after validating, by moving focus to the label.
            if (x.Key == Key.Return)
            {
                ValidateInput();
                LabelControl.Focus();
            }
        }
    }
}
