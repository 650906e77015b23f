/*
 * Binds one device parameter to a labelled combo box. Assigning Parameter puts the parameter's
 * name in the label, rebuilds the items from its predefined values, selects the current value
 * string and sets the range text as the tooltip. When the selection changes, the handler writes
 * the predefined value at the selected index back into the parameter. Static helpers cast an
 * object argument to a WPF or parameter type and read or write one member.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class SettingsControlEnumBox : UserControl
	{
		/// <summary>
		/// Holds the parameter from the last assignment, null included; the selection handler reads
		/// and writes this field.
		/// </summary>
		private IDeviceParameter parameter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SettingsControlEnumBox()
		{
            InitializeComponent();
		}

		public string Label
		{ [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (GetContent(LabelControl) != null)
				{
					return GetContent(LabelControl).ToString();
				}
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetContent(LabelControl, value);
			}
		}

		public bool IsEditable
		{ [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetEditable(InputControl);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetEditable(InputControl, value);
			}
		}

		/// <summary>
		/// Acts only on the combo box, so the label is not affected.
		/// </summary>
		public bool IsEnabled
		{ [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetEnabled(InputControl);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetEnabled(InputControl, value);
			}
		}

		public IDeviceParameter Parameter
		{ [MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// The field is assigned before the items are cleared and refilled, so selection
				// events raised during the rebuild see the new parameter.
				parameter = value;
				if (parameter == null)
				{
					// A null parameter is stored, but the label, items, selection and tooltip keep
					// whatever the previous parameter left there.
					return;
				}
				SetContent(LabelControl, GetParameterName(parameter));
				// Clearing first keeps repeated assignments from piling up entries.
				ClearItems(GetItems(InputControl));
				if (GetPredefinedValues(parameter) != null)
				{
                    // Items are added in array order, so a selected index maps straight back to
                    // the same index in the predefined values.
                    string[] predefinedValues = (string[])GetPredefinedValues(parameter);
                    foreach (string val in predefinedValues)
                    {
                        AddItem(GetItems(InputControl), val);
                    }
				}
				// Selects the item matching the parameter's current value string.
				SetSelectedValue(InputControl, GetValueAsString(parameter));
				SetToolTip(InputControl, GetRangeString(parameter));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return parameter;
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void InputControl_SelectionChanged(object o, SelectionChangedEventArgs x)
		{
            // An index of -1 occurs while the list is cleared or nothing is selected; the upper
            // bound keeps the index inside the array, so 3 values allow indices 0 to 2.
            if (GetSelectedIndex(InputControl) > -1 && GetSelectedIndex(InputControl) < ((Array)GetPredefinedValues(parameter)).Length)
            {
                // A string[] can be read through object[] by array covariance, and
                // SetValueAsString casts the element back to string.
                SetValueAsString(parameter, ((object[])GetPredefinedValues(parameter))[GetSelectedIndex(InputControl)]);
            }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetContent(object o)
		{
			return ((ContentControl)o).Content;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetContent(object o, object x)
		{
			((ContentControl)o).Content = x;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetEditable(object o, bool x)
		{
			((ComboBox)o).IsEditable = x;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetEditable(object o)
		{
			return ((ComboBox)o).IsEditable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetEnabled(object o, bool x)
		{
			((UIElement)o).IsEnabled = x;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool GetEnabled(object o)
		{
			return ((UIElement)o).IsEnabled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetParameterName(object o)
		{
			return ((IDeviceParameter)o).Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItems(object o)
		{
			return ((ItemsControl)o).Items;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ClearItems(object o)
		{
			((ItemCollection)o).Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPredefinedValues(object o)
		{
			return ((IDeviceParameter)o).PredefinedValues;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int AddItem(object o, object x)
		{
			// Returns the index of the new item.
			return ((ItemCollection)o).Add(x);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetValueAsString(object o)
		{
			return ((IDeviceParameter)o).ValueAsString;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSelectedValue(object o, object x)
		{
			((Selector)o).SelectedValue = x;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetRangeString(object o)
		{
			return ((IDeviceParameter)o).RangeString;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetToolTip(object o, object x)
		{
			((FrameworkElement)o).ToolTip = x;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetSelectedIndex(object o)
		{
			return ((Selector)o).SelectedIndex;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetValueAsString(object o, object x)
		{
			((IDeviceParameter)o).ValueAsString = (string)x;
		}

	}
}
