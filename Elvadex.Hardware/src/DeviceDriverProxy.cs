/*
 * Intercepts calls made on a DeviceDriver through a LinFu dynamic proxy and forwards them to the
 * wrapped driver instance, adding connection handling, caching and one retry. PreInit and Init get
 * their own connect sequences. Init is skipped when its arguments and the driver's special
 * parameters match what the last successful Init stored. Single-value setters are skipped when
 * they repeat the value last passed. Every other call is forwarded and retried once on an I/O
 * failure. Init state lives in static dictionaries shared by all proxies, keyed by DeviceId or
 * InstanceId, while the setter cache belongs to one proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using LinFu.DynamicProxy;
using System.Runtime.CompilerServices;

namespace Elvadex.Hardware
{
    /// <summary>
    /// LinFu calls BeforeInvoke, DoInvoke and AfterInvoke around each intercepted call; the first
    /// and last are empty, so all behaviour sits in DoInvoke.
    /// </summary>
    public class DeviceDriverProxy : IInvokeWrapper
    {
        /// <summary>
        /// Holds the arguments of the last successful Init, keyed by DeviceId. InvokeInit compares
        /// new arguments against them.
        /// </summary>
        private static readonly Dictionary<string, object[]> initializationParameters = new Dictionary<string, object[]>();
        /// <summary>
        /// Holds the driver's SpecialParameters as stored after the last successful Init, keyed by
        /// DeviceId.
        /// </summary>
        private static readonly Dictionary<string, List<IDeviceParameter>> specialParameters = new Dictionary<string, List<IDeviceParameter>>();
        /// <summary>
        /// Keyed by InstanceId rather than DeviceId, so each driver instance has its own flag.
        /// </summary>
        private static readonly Dictionary<string, bool> initializedDrivers = new Dictionary<string, bool>();
        /// <summary>
        /// Set only after PreInit has run through this proxy; it is never set back to false here.
        /// </summary>
        private static readonly Dictionary<string, bool> preInitializedDrivers = new Dictionary<string, bool>();

        /// <summary>
        /// Maps "TypeName-&gt;MethodName" to the string form of the last value passed to that
        /// setter. Identical repeats are then not sent to the driver.
        /// </summary>
        private readonly Dictionary<string, string> lastSetterValues;
        /// <summary>
        /// The real driver instance; all reflective invocations target it, not the proxy.
        /// </summary>
        private readonly DeviceDriver driver;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceDriverProxy(DeviceDriver target)
        {
            // Save the target object
            driver = target;

            // Init dictionary
            lastSetterValues = new Dictionary<string, string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeInvoke(InvocationInfo info)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object DoInvoke(InvocationInfo info)
        {
            var methodName = info.TargetMethod.Name;

            // PreInit clears the initialized flag first, so the next Init always calls the driver.
            // It then connects for the call and disconnects afterwards.
            if (methodName.Equals("PreInit"))
            {
                SetInitialized(driver, false);
                driver.Connect();
                var result = InvokeTarget(info, driver, info.Arguments);
                preInitializedDrivers[driver.InstanceId] = true;
                driver.Disconnect();
                return result;
            }

            // Init connects before InvokeInit decides whether the driver's Init actually runs.
            if (methodName.Equals("Init"))
            {
                driver.Connect();
                return InvokeInit(info);
            }

            // Stop clears the setter cache and still falls through to a normal invocation below.
            if (methodName.Equals("Stop"))
            {
                lastSetterValues.Clear();
            }

            // These bulk setters must be checked before the generic "Set" prefix. They bypass both
            // the value cache and the I/O retry in InvokeTarget.
            if (methodName.StartsWith("SetParameterValues"))
            {
                return info.TargetMethod.Invoke(driver, info.Arguments);
            }

            if (methodName.StartsWith("SetParameters"))
            {
                return info.TargetMethod.Invoke(driver, info.Arguments);
            }

            var arguments = info.Arguments;

            if (methodName.StartsWith("Set") && arguments != null && arguments.Length > 0)
            {
                // The key omits argument positions, so each setter method has a single cache slot.
                var key = info.Target.GetType().Name + "->" + methodName;

                // For SetX(5) called twice, the first call adds "5" under the key and invokes the
                // driver. The second finds "5" and returns null without invoking.
                for (var idx = 0; idx < arguments.Length; idx++)
                {
                    var value = ToStringOrEmpty(arguments[idx]);

                    if (lastSetterValues.ContainsKey(key))
                    {
                        // The same value has already been set, skip the call
                        if (string.CompareOrdinal(lastSetterValues[key], value) == 0)
                        {
                            return null;
                        }

                        lastSetterValues.Remove(key);
                    }

                    lastSetterValues.Add(key, value);
                }
            }

            // The flag lets the finally block tell a normal return from an exception without
            // catching it.
            var succeeded = false;
            try
            {
                var result = InvokeTarget(info, driver, arguments);
                succeeded = true;
                return result;
            }
            finally
            {
                // Cached values are no longer reliable after a failed call
                if (!succeeded)
                {
                    // A failed call leaves the device state unknown, so every cached setter value
                    // is dropped. The next setter calls then reach the driver again.
                    lastSetterValues.Clear();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object InvokeTarget(InvocationInfo info, object target, object[] arguments)
        {
            try
            {
                // Exceptions thrown inside the driver arrive wrapped in TargetInvocationException.
                return info.TargetMethod.Invoke(target, arguments);
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (TargetInvocationException ex) when (ex.InnerException is IOException)
            {
                // Reconnect on this I/O error before retrying the call
                if (ex.InnerException.Message.Contains("-1073807194"))
                {
                    // A reconnect happens only when the inner message contains this code. Other
                    // I/O errors are retried on the existing connection.
                    driver.Connect();
                }

                // A single retry; if it fails again, its exception propagates to the caller.
                return info.TargetMethod.Invoke(target, arguments);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AfterInvoke(InvocationInfo info, object returnValue)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInitialized(DeviceDriver deviceDriver)
        {
            // An InstanceId with no entry counts as not initialized.
            return initializedDrivers.ContainsKey(deviceDriver.InstanceId) && initializedDrivers[deviceDriver.InstanceId];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetInitialized(DeviceDriver deviceDriver, bool initialized)
        {
            if (!initializedDrivers.ContainsKey(deviceDriver.InstanceId))
            {
                // Adds a new entry or overwrites the existing flag, so it can be called repeatedly
                // for the same instance.
                initializedDrivers.Add(deviceDriver.InstanceId, initialized);
            }
            else
            {
                initializedDrivers[deviceDriver.InstanceId] = initialized;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPreInitialized(DeviceDriver deviceDriver)
        {
            return preInitializedDrivers.ContainsKey(deviceDriver.InstanceId) && preInitializedDrivers[deviceDriver.InstanceId];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetInitialization()
        {
            // Initialized and pre-initialized flags are kept. After this, an Init with arguments
            // still runs, because GetInitializationParameters returns null.
            initializationParameters.Clear();
            specialParameters.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object[] GetInitializationParameters(string deviceId)
        {
            if (initializationParameters.ContainsKey(deviceId))
            {
                return initializationParameters[deviceId];
            }

            // Null means no Init with stored arguments yet, and InvokeInit treats that as a
            // change.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IDeviceParameter> GetSpecialParameters(string deviceId)
        {
            if (specialParameters.ContainsKey(deviceId))
            {
                return specialParameters[deviceId];
            }

            return null;
        }

        /// <summary>
        /// Calls the driver's Init only when the initialization arguments or special parameters have changed
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private object InvokeInit(InvocationInfo info)
        {
            // Starts from the initialized flag. An uninitialized driver always runs Init, and the
            // checks below can only turn an initialized driver into a changed one.
            var unchanged = IsInitialized(driver);
            var deviceId = driver.DeviceId;
            var arguments = info.Arguments;

            // With no arguments, only the special parameters can mark Init as changed.
            if (arguments != null && arguments.Length > 0)
            {
                var firstArgument = arguments[0];

                if (unchanged)
                {
                    var previousArguments = GetInitializationParameters(deviceId);

                    if (previousArguments == null || previousArguments.Length == 0)
                    {
                        unchanged = false;
                    }
                    else if (firstArgument is List<FrequencySegment>)
                    {
                        // Segments are compared pairwise by index with IsEqual for the driver's
                        // DeviceType. A differing count or any single mismatch forces a new Init.
                        var newSegments = ToFrequencySegments(firstArgument);
                        var previousSegments = ToFrequencySegments(previousArguments[0]);

                        if (previousSegments.Count != newSegments.Count)
                        {
                            unchanged = false;
                        }
                        else
                        {
                            for (var idx = 0; idx < previousSegments.Count; idx++)
                            {
                                if (!previousSegments[idx].IsEqual(newSegments[idx], driver.DeviceType))
                                {
                                    unchanged = false;
                                    break;
                                }
                            }
                        }
                    }
                    else if (firstArgument is List<IDeviceParameter>)
                    {
                        var newParameters = ToParameterList(firstArgument);
                        var previousParameters = ToParameterList(previousArguments[0]);

                        // A first argument of any other type is not compared, so only the
                        // special-parameter check below can force a rerun.
                        if (!AreParametersEqual(newParameters, previousParameters))
                        {
                            unchanged = false;
                        }
                    }
                }
            }

            // A null store (no earlier successful Init or after ResetInitialization) skips this
            // comparison.
            var storedSpecialParameters = GetSpecialParameters(deviceId);
            if (storedSpecialParameters != null && !AreParametersEqual(driver.SpecialParameters, storedSpecialParameters))
            {
                unchanged = false;
            }

            if (unchanged)
            {
                // Nothing has changed, so the driver is left as it is and the call returns null.
                return null;
            }

            // A real Init resets the device, so cached setter values no longer reflect it.
            lastSetterValues.Clear();

            if (!IsPreInitialized(driver))
            {
                // Runs PreInit through this same driver object; PreInit must come before the first
                // Init.
                driver.PreInit();
            }

            var succeeded = false;
            try
            {
                var result = info.TargetMethod.Invoke(driver, arguments);
                succeeded = true;

                // Arguments and special parameters are stored only after the driver's Init
                // returned. A throwing Init keeps the previous snapshot.
                var argumentsCopy = ObjectExtensions.Copy<object[]>(arguments, false);
                if (!initializationParameters.ContainsKey(deviceId))
                {
                    initializationParameters.Add(deviceId, argumentsCopy);
                }
                else
                {
                    initializationParameters[deviceId] = argumentsCopy;
                }

                var specialParametersCopy = ObjectExtensions.Copy<List<IDeviceParameter>>(driver.SpecialParameters, false);
                if (!specialParameters.ContainsKey(deviceId))
                {
                    specialParameters.Add(deviceId, specialParametersCopy);
                }
                else
                {
                    specialParameters[deviceId] = specialParametersCopy;
                }

                // Listeners are notified after the snapshot is stored, so they run once per real
                // Init.
                foreach (IDeviceParameter parameter in driver.SpecialParameters)
                {
                    if (parameter.HasValueChangeListeners)
                    {
                        parameter.NotifyValueChangeListeners();
                    }
                }

                ShowManualSettingsMessage(arguments);

                return result;
            }
            finally
            {
                // Records the outcome either way; a failed Init leaves the instance uninitialized,
                // so the next Init call runs again.
                SetInitialized(driver, succeeded);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<FrequencySegment> ToFrequencySegments(object value)
        {
            // The ArgumentException only fires when a caller passes a list of another type;
            // InvokeInit checks the type first.
            if (!(value is List<FrequencySegment>)) throw new ArgumentException("List<FrequencySegment> type expected as the initialization method argument.");

            return ((List<FrequencySegment>)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<IDeviceParameter> ToParameterList(object value)
        {
            if (!(value is List<IDeviceParameter>)) throw new ArgumentException("ICollection<IDeviceParameter> type expected as the method argument.");

            return (List<IDeviceParameter>)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AreParametersEqual(List<IDeviceParameter> currentValue, List<IDeviceParameter> parameterValues)
        {
            // Compares by position with ValueAsString. The ignore flag is read from the second
            // list, which is the stored snapshot in both callers. For example, stored ["10","A"]
            // against current ["10","B"] is equal when the second stored parameter is ignored.
            if (parameterValues.Count != currentValue.Count) return false;

            for (var idx = 0; idx < parameterValues.Count; idx++)
            {
                var param = parameterValues[idx];

                if (!param.IgnoreAtInitParameterChangedCheck && (param.ValueAsString != currentValue[idx].ValueAsString))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the user to adjust the device settings manually when calibration is requested
        /// </summary>
        /// <param name="args">Initialization method list arguments</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowManualSettingsMessage(object[] args)
        {
            var resultMessage = "Now you can modify device settings manually, click Ok to continue with the measurement.";

            // Only Init calls whose first argument is a frequency segment list can trigger the
            // prompt, and only the first segment is examined.
            if (args == null || args.Length == 0 || !(args[0] is List<FrequencySegment>))
            {
                return;
            }

            List<FrequencySegment> frequencySegments = ToFrequencySegments(args[0]);

            if (frequencySegments == null || frequencySegments.Count <= 0)
            {
                return;
            }

            var calibrateParameter = frequencySegments[0].GetParameter(typeof(CalibrateParameter), driver.DeviceType, 0) as CalibrateParameter;

            if (calibrateParameter == null)
            {
                return;
            }

            // Calibrate "No" never prompts and "Yes" always prompts. "Auto" prompts only for a
            // reflection S-parameter: "S11..." or "S22..." prompts, "S21" does not. Any other
            // value prompts nothing.
            if (calibrateParameter.ValueAsString == CalibrateParameterValues.No.ToString())
            {
                return;
            }

            if (calibrateParameter.ValueAsString == CalibrateParameterValues.Yes.ToString())
            {
                // Shown with an OK button, so Init returns only after the user has acknowledged
                // it.
                ApplicationMessageHandler.ShowMessage(resultMessage, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.None);
                return;
            }

            if (calibrateParameter.ValueAsString != CalibrateParameterValues.Auto.ToString())
            {
                return;
            }

            var parameter = frequencySegments[0].GetParameter(typeof(SParameter), driver.DeviceType, 0) as SParameter;

            if (parameter == null)
            {
                return;
            }

            if (parameter.ValueAsString.StartsWith("S11") || parameter.ValueAsString.StartsWith("S22"))
            {
                ApplicationMessageHandler.ShowMessage(resultMessage, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.None);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static T CreateProxy<T>(T driverInstance) where T : DeviceDriver
        {
            // The generated proxy forwards calls to the interceptor, which invokes the given
            // instance. Callers must use the returned proxy for any of this handling to apply.
            var customerProxyFactory = new ProxyFactory();

            var intercepter = new DeviceDriverProxy(driverInstance);

            return customerProxyFactory.CreateProxy<T>(intercepter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DeviceDriver CreateProxy(DeviceDriver driverInstance)
        {
            var driverProxyFactory = new ProxyFactory();

            var intercepter = new DeviceDriverProxy(driverInstance);

            // Uses the instance's runtime type, so the proxy matches the concrete driver class
            // even when the static type is DeviceDriver.
            return (DeviceDriver)driverProxyFactory.CreateProxy(driverInstance.GetType(), intercepter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ToStringOrEmpty(object value)
        {
            // A null argument and one whose ToString is empty produce the same cache value.
            if (value != null)
            {
                return value.ToString();
            }

            return "";
        }
    }
}
