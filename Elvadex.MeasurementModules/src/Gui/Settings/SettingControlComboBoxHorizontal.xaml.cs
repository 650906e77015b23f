/*
 * Shows one device parameter as a label and a combo box, filling the list from the parameter's
 * predefined values or, if it has none, from its current value. Typed or chosen text is written
 * back to the parameter when the box loses focus or Return is released, and the text the parameter
 * then reports is shown. ParameterValueChanged fires only after a successful write; rejected input
 * shows a message in the error label. If an entry handler is given, a button opens its editor and
 * puts the chosen entry name into the box.
 */
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Gui;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable disable

namespace Elvadex.MeasurementModules.Gui.Settings;

public partial class SettingControlComboBoxHorizontal : UserControl
{
   #region Private fields

   /// <summary>
   /// Must be set before ValidateInput runs, because that method uses Parameter without a null
   /// check.
   /// </summary>
   IDeviceParameter _parameter;

   #endregion

   #region Constructor

   public SettingControlComboBoxHorizontal() : this(null) { }

   public SettingControlComboBoxHorizontal(IDeviceParameter parameter) : this(parameter, null) { }

   public SettingControlComboBoxHorizontal(IDeviceParameter parameter, EntryActionHandler actionHandler)
   {
      InitializeComponent();
      EntryHandler = actionHandler;
      // The button is shown only when a handler exists, and the click handler checks for null
      // again.
      OpenButton.Visibility = actionHandler != null ? Visibility.Visible : Visibility.Collapsed;
      Parameter = parameter;
   }

   public EntryActionHandler EntryHandler { get; private set; }

   #endregion

   #region SettingControlComboBoxHorizontal Members

   public IDeviceParameter Parameter
   {
      get => _parameter;
      set
      {
         _parameter = value;
         // Assigning null stores it but leaves the label, list and text from the previous
         // parameter on screen.
         if (value != null)
         {
            LabelControl.Content = value.Name;
            InputControl.Items.Clear();
            var values = value.PredefinedValues;
            if (values != null)
            {
               foreach (var name in values)
               {
                  InputControl.Items.Add(name);
               }
            }
            else
            {
               InputControl.Items.Add(value.ValueAsString);
            }
            InputControl.Text = value.ValueAsString;
            // With an empty range the tooltip is not cleared, so one from an earlier parameter
            // stays.
            if (!string.IsNullOrEmpty(value.RangeString))
            {
               InputControl.ToolTip = value.Name + ": " + value.RangeString;
            }
            InputControl.IsEditable = value.CanHaveCustomValue;
            // Input is blocked if the parameter is either locked or read-only.
            InputControl.IsEnabled = !value.IsLocked && !value.IsReadonly;
         }
      }
   }

   public string Label
   {
      get
      {
         if (LabelControl.Content != null)
         {
            return LabelControl.Content.ToString();
         }

         return null;
      }
      set => LabelControl.Content = value;
   }

   public bool IsEditable
   {
      get => InputControl.IsEditable;
      set => InputControl.IsEditable = value;
   }

   public bool IsEnabled
   {
      get => InputControl.IsEnabled;
      set => InputControl.IsEnabled = value;
   }

   public event DeviceParameterValueChanged ParameterValueChanged;

   public void ValidateInput()
   {
      if (!string.IsNullOrEmpty(InputControl.Text))
      {
         ErrorLabel.Visibility = Visibility.Collapsed;
         try
         {
            // The parameter's setter decides whether the text is valid; reading the value back
            // shows the parameter's own formatting.
            Parameter.ValueAsString = InputControl.Text;
            InputControl.Text = Parameter.ValueAsString;
            OnParameterValueChanged(Parameter);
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
      else
      {
         ErrorLabel.Content = "Enter value";
         ErrorLabel.Visibility = Visibility.Visible;
      }
   }

   void InputControl_LostFocus(object o, RoutedEventArgs x)
   {
      ValidateInput();
   }

   void InputControl_KeyUp(object o, KeyEventArgs x)
   {
      if (x.Key == Key.Return)
      {
         ValidateInput();
         // Moving focus to the label takes it away from the input.
         LabelControl.Focus();
      }
   }

   protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
   {
      ParameterValueChanged?.Invoke(parameter);
   }

   private void OpenButton_Click(object o, RoutedEventArgs x)
   {
      if (EntryHandler != null)
      {
         try
         {
            EntryHandler.EditEntry();
            InputControl.Text = EntryHandler.GetEntryName();
         }
         catch (Exception e)
         {
            ApplicationMessageHandler.ShowMessage(e.Message, "", MessageBoxButton.OK, MessageBoxImage.None);
            Log.Error("Entry editing error", e);
         }
      }
   }

   #endregion
}
