/*
 * A WPF user control that shows one device parameter as a label and a text box, lets the user edit
 * its value as text, and writes accepted text back into the parameter. Setting Parameter fills the
 * label, text, tooltip and enabled state. ValidateInput runs when the box loses focus or Return is
 * released, and it reports empty, out-of-range or malformed input in ErrorLabel. Each accepted
 * edit, and each close of the field-probe dialog, raises ParameterValueChanged with the parameter.
 * ValidateInput reads the stored parameter, so Parameter must be set before the user can type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.Gui.Settings;

/// <summary>
///     Interaction logic for SettingControlTextBox.xaml
/// </summary>
public partial class SettingControlTextBox : UserControl
{
    private IDeviceParameter deviceParameter;

    private bool emptyValueAllowed;
    private DeviceParameterValueChanged parameterValueChanged;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SettingControlTextBox()
    {
        InitializeComponent();
    }

    public SettingControlTextBox(IDeviceParameter parameter) : this()
    {
        Parameter = parameter;
    }

    public IDeviceParameter Parameter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            deviceParameter = value;
            // A null value is stored, but the label, text and tooltip from any earlier parameter
            // stay on screen.
            if (deviceParameter == null) return;

            LabelControl.Content = deviceParameter.Name;

            var showRange = value.IsReadonly || Constants.ParameterRangesToShow.Contains(value.Name);
            if (showRange && !string.IsNullOrEmpty(deviceParameter.RangeString))
                InputControl.Text = deviceParameter.RangeString;
            else
                InputControl.Text = deviceParameter.ValueAsString;

            if (!string.IsNullOrEmpty(deviceParameter.RangeString))
                InputControl.ToolTip = deviceParameter.Name + ": " + deviceParameter.RangeString;

            InputControl.IsEnabled = value.CanHaveCustomValue && !value.IsLocked && !showRange;
            // The Open button is only ever shown here, so setting a different kind of parameter
            // later does not hide it.
            if (deviceParameter is FieldProbeSpecsValueParameter) OpenButton.Visibility = Visibility.Visible;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => deviceParameter;
    }

    public string Label
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => LabelControl.Content?.ToString();
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => LabelControl.Content = value;
    }

    public bool IsEditable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => InputControl.IsEnabled;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => InputControl.IsEnabled = value;
    }

    /// <summary>
    /// This hides the inherited UIElement.IsEnabled and, like IsEditable, only toggles the text
    /// box. Code that holds the control through a base-type reference gets the base property.
    /// </summary>
    public bool IsEnabled
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => InputControl.IsEnabled;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => InputControl.IsEnabled = value;
    }

    public bool EmptyValueAllowed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => emptyValueAllowed;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => emptyValueAllowed = value;
    }

    public event DeviceParameterValueChanged ParameterValueChanged
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add
        {
            // Lock-free add: the new handler is combined with a snapshot of the field.
            // CompareExchange stores it only if the field still equals the snapshot; otherwise it
            // loops with the newer value.
            DeviceParameterValueChanged o;
            var x = parameterValueChanged;
            do
            {
                o = x;
                var y = (DeviceParameterValueChanged)Delegate.Combine(o, value);
                x = Interlocked.CompareExchange(ref parameterValueChanged, y, o);
            } while (x != o);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        remove
        {
            DeviceParameterValueChanged o;
            var x = parameterValueChanged;
            do
            {
                o = x;
                var y = (DeviceParameterValueChanged)Delegate.Remove(o, value);
                x = Interlocked.CompareExchange(ref parameterValueChanged, y, o);
            } while (x != o);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ValidateInput()
    {
        // Empty text is rejected only when neither the control nor the parameter allows it.
        // Otherwise the empty string goes to the parameter's setter.
        if (string.IsNullOrEmpty(InputControl.Text) && !EmptyValueAllowed && !deviceParameter.IsNullValueAllowed)
        {
            ErrorLabel.Content = "Enter value";
            ErrorLabel.Visibility = Visibility.Visible;
            return;
        }

        ErrorLabel.Visibility = Visibility.Collapsed;
        try
        {
            // The setter throws on bad text. Reading ValueAsString back makes the box show the
            // parameter's own formatting, and the event fires only if the setter succeeded.
            deviceParameter.ValueAsString = InputControl.Text;
            InputControl.Text = deviceParameter.ValueAsString;
            OnParameterValueChanged(deviceParameter);
        }
        catch (ArgumentOutOfRangeException)
        {
            ErrorLabel.Content = "Out of range";
            ErrorLabel.Visibility = Visibility.Visible;
        }
        catch (FormatException)
        {
            ErrorLabel.Content = "Invalid value";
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
        if (x.Key == Key.Return)
        {
            ValidateInput();
            LabelControl.Focus();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
    {
        // The local copy keeps a handler removed on another thread between the null check and the
        // call from causing a null invocation.
        var handler = parameterValueChanged;
        handler?.Invoke(parameter);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OpenButton_Click(object o, RoutedEventArgs x)
    {
        if (deviceParameter is FieldProbeSpecsValueParameter)
        {
            var fieldProbeSensorControl = new FieldProbeSensorControl();
            fieldProbeSensorControl.SensorParameter = (FieldProbeSpecsValueParameter)deviceParameter;
            var ownerWindow = (Window)Tools.GetTopParent(OpenButton);
            var settingsPanelWindow = new SettingsPanelWindow();
            settingsPanelWindow.Title = "Field Probe";
            settingsPanelWindow.Controls.Children.Add(fieldProbeSensorControl);
            settingsPanelWindow.Owner = ownerWindow;
            settingsPanelWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            var dialogOpenPosition = Tools.GetDialogOpenPosition(ownerWindow, OpenButton);
            // The dialog's bottom edge sits on the computed point, centred horizontally on it. For
            // example, X=400 with Width=300 gives Left=250.
            settingsPanelWindow.Left = dialogOpenPosition.X - settingsPanelWindow.Width / 2.0;
            settingsPanelWindow.Top = dialogOpenPosition.Y - settingsPanelWindow.Height;
            settingsPanelWindow.ShowDialog();
            // Raised after the modal dialog closes, whether or not anything was changed in it.
            OnParameterValueChanged(deviceParameter);
        }
    }
}
