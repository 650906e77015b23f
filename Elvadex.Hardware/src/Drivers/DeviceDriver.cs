/*
 * Abstract base for instrument drivers. It holds the device's parameters, its interface, address
 * and server address, and one DeviceConnection. It also wraps that connection's I/O so failures
 * surface as IOExceptions naming the device. Parameter values reach a concrete driver by
 * reflection: each name is mapped to a public "Set…" method taking one IDeviceParameter. Frequency
 * segments can carry their own copies of special parameters that are marked for per-segment
 * values. A legacy (Daltalix 10) driver can be wrapped; its XML description then fills the
 * parameters, and Connect hands it a communication wrapper. For connection-capable devices the
 * expected order is Connect, then PreInit (identification, then PreInit1), because PreInit reads
 * from the open connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Legacy;
using Elvadex.Hardware.Visa;
using Daltalix.Measurement.Settings;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Globalization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Comunication;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    [DeviceDriverAttribute]
    public abstract partial class DeviceDriver : IDeviceDriver
    {
        /// <summary>
        /// Names under which parameters are stored and looked up, e.g. FREQUENCYRANGE keys the
        /// frequency range in DeviceParameters. GetParameterSetterMethod derives setter names from
        /// parameter names like these.
        /// </summary>
        public const String VBW = "Vbw";
        public const String RBW = "Rbw";
        public const String IFBW = "IFBW";
        public const String SPAN = "Span";
        public const String SPARAMETER = "S-Parameter";
        public const String SPARAMETER_S11 = "S11";
        public const String SPARAMETER_S21 = "S21";
        public const String SPARAMETER_S12 = "S12";
        public const String SPARAMETER_S22 = "S22";
        public const String SPEED = "Speed";
        public const String SWEEPTIME = "SweepTime";
        public const String POINTS = "Points";
        public const String DWELLTIME = "DwellTime";
        public const String GATING = "Gating";
        public const String GATESTART = "GateStart";
        public const String GATESTOP = "GateStop";
        public const String TRACKINGGENERATOR_LEVEL = "TrackingGeneratorLevel";
        public const String TRACKINGGENERATOR = "TrackingGenerator";
        public const String TRACKINGGENERATOR_ATTENUATION = "TGAttenuation";
        public const String DELAY = "Delay";
        public const String DETECTOR = "Detector";
        public const String SMOOTHING = "Smoothing";
        public const String DISTANCE_RANGE = "DistanceRange";
        public const String ROTATION_RANGE = "AngleRange";
        public const String HORIZONTAL_RANGE = "HorizontalRange";
        public const String VERTICAL_RANGE = "VerticalRange";
        public const String INPUT_ATTENUATOR = "InputAttenuator";
        public const String INPUT = "Input";
        public const String BAND = "Band";
        public const String RANGE = "Range";
        /// <summary>
        /// Setter lookup strips spaces, dots and dashes, so "Nr.Reads" is served by SetNrReads,
        /// "Max Input" by SetMaxInput and "RBW-Filter" by SetRBWFilter.
        /// </summary>
        public const String NRREADS = "Nr.Reads";
        public const String POWERMETER_AVERAGE = "PowermeterAverage";
        public const String INTEGRATION_TIME = "IntegrationTime";
        public const String FREQUENCYRANGE = "FrequencyRange";
        public const String FIELDSTRENGTHRANGE = "FieldStrengthRange";
        public const String POWERGAIN = "PowerGain";
        public const String POWERLEVEL = "PowerLevel";
        public const String MAXINPUT = "Max Input";
        public const String NOISEPOWER = "Noise Power";
        public const String POWERLEVEL1 = "PowerLevel1";
        public const String POWERLEVEL2 = "PowerLevel2";
        public const String POWERMETERRANGE = "PowerMeterRange";
        public const String DIGITS = "Digits";
        public const String CHANNEL = "Channel";
        public const String SENSOR1 = "Sensor1";
        public const String SENSOR2 = "Sensor2";
        public const String PREAMPLIFIER = "Preamplifier";
        public const String PREAMPLIFIERRANGE = "PreamplifierRange";
        public const String RBWFILTER = "RBW-Filter";
        public const String RECEIVE_ANTENNA = "ReceiveAntenna";
        public const String REFERENCE_LEVEL = "ReferenceLevel";
        public const String RESOLUTION = "Resolution";
        public const String REFERENCEOSCILLATOR = "ReferenceOscillator";
        public const String RF = "RF";
        public const String CALIBRATE = "Calibrate";
        public const String COUPLING = "Coupling";
        public const String DEVICEADDRESS = "Deviceaddress";
        public const String ON = "On";
        public const String OFF = "Off";
        public const String AUTO = "Auto";
        public const String PARAM = "Param";
        public const float NOT_TESTED_VERSION = 0.5f;
        public const float NOT_TESTED_VERSION1 = 0.7f;

        /** The name of the parameterless driver method which should
         *  be called to pre-initialize the drivers after all parameters
         *  of the device are read. */

        public const string PREINIT_METHOD_NAME = "PreInit";

        /** The name of the parameterless driver method which should
         *  be called to initialize the drivers before any measurement. */

        public const string INIT_METHOD_NAME = "Init";

        /** The name of the parameterless driver method which should 
         *  be called to stop execution of the current command of the 
         *  driver. */

        public const string STOP_METHOD_NAME = "Stop";

        /** The name of the parameterless driver method which should be
         *  called to disconnect the driver communication object 
         *  associated with the device. */

        public const string DISCONNECT_METHOD_NAME = "Disconnect";

        /** The name of the setter method of the driver which sets in
         *  one call a complete set of (changed) drivers parameters. */

        public const string SET_PARAMETER_VALUES_METHOD_NAME = "SetParameterValues";

        /** The name of the setter method of the driver which sets all
         * setting parameters of the measurement device. */

        public const string SET_PARAMETERS_METHOD_NAME = "SetParameters";

        /** The name of the method of the driver which sets the frequency
         *  of the device. */

        public const string SET_FREQUENCY_METHOD_NAME = "SetFrequency";

        /** The name of the prefix of driver "setter" methods. */

        public const string SETTER_METHOD_PREFIX = "Set";
        /// <summary>
        /// DeviceName joins manufacturer and model with this tab. Write, WriteSafe and QueryCommand
        /// turn it into a space in their error text; the read and connect messages keep it.
        /// </summary>
        public const char MANUFACTURER_MODEL_SEPARATOR = '\t'; // tab separator

        /// <summary>
        /// Used as the sec argument of SetSRQTimeout when the caller passes none.
        /// </summary>
        protected const int DEFAULT_SRQ_TIMEOUT = 10;


        /// <summary>
        /// Appears first in ToString and in DeviceId.
        /// </summary>
        public abstract string DeviceTypeName { get; }

        /// <summary>
        /// Shared by every driver instance so each gets its own InstanceId; incremented under the
        /// lock object below.
        /// </summary>
        private static int _instanceIdCounter;
        private static readonly object _instanceIdCounterLockObject = new object();
        /// <summary>
        /// Null when the driver has no address; IsConnectionCapable is then false and Connect does
        /// nothing.
        /// </summary>
        protected IDeviceParameter _address;
        /// <summary>
        /// C11 for native drivers; InitWrappedDaltalix10Driver switches it to C10 once a wrapped
        /// description has been read.
        /// </summary>
        private DALTALIX_VERSION _daltalixVersion;
        protected DeviceConnection _connection;
        protected DeviceParameters _deviceParameters;
        protected int _instanceId;
        protected EnumParameter<Comunication.Interfaces> _interface;
        protected IDeviceParameter _serverAddress;
        protected List<object> _specialData;
        protected List<IDeviceParameter> _specialParameters;
        /// <summary>
        /// Null until assigned through FrequencySegments; while null, UpdateFrequencySegments does
        /// nothing and SetFrequencyDependentSpecialParameters returns early.
        /// </summary>
        private List<FrequencySegment> _frequencySegments;

        protected bool demo;
        protected bool _manual;
        protected DeviceInfo deviceInfo;
        protected string manufacturer;
        protected StringParameter models;
        protected IDeviceParameter slot;

        /// <summary>
        /// Managed thread id of the thread that last ran Connect.
        /// </summary>
        protected int ThreadId;
        /// <summary>
        /// Set from the wrapped driver's version string; stays 0 if that string does not parse as a
        /// float.
        /// </summary>
        protected float version;

        /// <summary>
        /// Null for native drivers. Disconnect, Connect, PreInit and PreInit1 all take a separate
        /// path when it is set.
        /// </summary>
        protected Daltalix.Hardware.Common.DeviceDriver WrappedDaltalix10Driver;

        /// <summary>
        /// Only subclasses can set this; it starts false.
        /// </summary>
        public bool DriverForInternalUse { get; protected set; } = false;

        /// <summary>
        /// The wrapping constructor chains to this one, so its work always runs first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DeviceDriver()
        {
            _daltalixVersion = DALTALIX_VERSION.C11;

            // No driver is wrapped yet at this point, so this call returns at once; the wrapping
            // constructor repeats it once _deviceParameters exists.
            InitWrappedDaltalix10Driver();

            _daltalixVersion = DALTALIX_VERSION.C11;

            _instanceId = GetNextInstanceId();
            // Keyed by DeviceType, which by default is the base class of the concrete driver type,
            // not the concrete type itself.
            _deviceParameters = new DeviceParameters(DeviceType);
            _specialParameters = new List<IDeviceParameter>();
            _specialData = new List<object>();
            // Starts with a null value; Connect passes its value as the server address of the
            // connection.
            _serverAddress =  new StringParameter("VISA Server", (string) null);
        }

        /// <summary>
        /// Wraps a driver of the older generation (Daltalix 10).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DeviceDriver(Daltalix.Hardware.Common.DeviceDriver driver) : this()
        {
            // this() has already built _deviceParameters and the other lists, so the call below
            // can add the converted legacy parameters to them.
            WrappedDaltalix10Driver = driver;
            InitWrappedDaltalix10Driver();
        }

        /// <summary>
        /// Takes maker, models, version, interface, address (IEC) and the editable parameters from
        /// the wrapped driver's description. Does nothing when no driver is wrapped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitWrappedDaltalix10Driver()
        {
            if (WrappedDaltalix10Driver == null)
                return;

            // The description comes from the wrapped driver as XML text, and its first child node
            // is treated as the root element.
            XmlDocument document = new XmlDocument();
            document.LoadXml(WrappedDaltalix10Driver.GetDescription());
            WrappedDaltalix10Description = new DeviceDescriptionWrapper((XmlElement) document.FirstChild);

            // Stays null when the description has no Manufacturer parameter.
            manufacturer = (string) WrappedDaltalix10Description.GetParameter("Manufacturer")?.Value;
            models = new StringParameter(Daltalix10ConversionUtils.GetParameterValues(WrappedDaltalix10Description.GetParameter("Model")).ToArray());
            // Invariant culture makes "1.5" parse the same on every system locale.
            float.TryParse(WrappedDaltalix10Driver.GetVersion(), NumberStyles.Float, CultureInfo.InvariantCulture, out version);

            // The first listed interface becomes the default, parsed case-insensitively, while all
            // listed names stay selectable. For ["gpib0","TCPIP"] the default is GPIB0. With no
            // entries _interface stays null and the device counts as not connection-capable.
            string[] interfaces = Daltalix10ConversionUtils.GetParameterValues(WrappedDaltalix10Description.GetParameter("Interface")).ToArray();
            if (interfaces.Length > 0)
                _interface = new EnumParameter<Interfaces>((Interfaces) Enum.Parse(typeof(Interfaces), interfaces[0], true), interfaces);

            // The IEC entry becomes the device address. The loop below skips it so it does not
            // also show up as an ordinary device parameter.
            SettingsParameterWrapper iec = WrappedDaltalix10Description.GetParameter("IEC");
            if (iec != null)
                _address = Daltalix10ConversionUtils.ConvertParameter(iec);

            foreach (SettingsParameterWrapper parameter in WrappedDaltalix10Description.EditableParameters)
            {
                if (parameter.Name != "IEC")
                    _deviceParameters.Add(Daltalix10ConversionUtils.ConvertParameter(parameter));
            }

            // The frequency range is read-only and keeps the description's Min and Max as strings;
            // a null bound stays null.
            SettingsParameterWrapper frequencyRange = WrappedDaltalix10Description.GetParameter(FREQUENCYRANGE);
            if (frequencyRange != null)
                _deviceParameters.Add(new FrequencyRange(FREQUENCYRANGE, null, frequencyRange.Min?.ToString(), frequencyRange.Max?.ToString()) { IsReadonly = true });

            // Set last, so a failure while converting the description leaves the version at C11.
            _daltalixVersion = DALTALIX_VERSION.C10;
        }

    
        protected Daltalix.Measurement.Settings.DeviceDescriptionWrapper WrappedDaltalix10Description { get; set; }

        /// <summary>
        /// E.g. type name "Receiver" with version 1.5 yields "Receiver v1.5 C10"; the float uses
        /// the current culture's decimal separator.
        /// </summary>
        public string DriverDaltalixVersionString => ToString() + " " + DaltalixVersion.ToString();

        /// <summary>
        /// Needs Models to be set; native drivers have to assign models themselves.
        /// </summary>
        public string DeviceName => Manufacturer + MANUFACTURER_MODEL_SEPARATOR + Models.ValueAsString;


        public DeviceConnection Connection => _connection;

        public virtual string Manufacturer => manufacturer;

        public virtual StringParameter Models => models;

        public virtual float Version => version;

        public virtual EnumParameter<Comunication.Interfaces> Interface => _interface;

        public virtual IDeviceParameter Address => _address;

        public virtual IDeviceParameter ServerAddress => _serverAddress;

        public IDeviceParameter Slot => slot;

        public virtual List<IDeviceParameter> SpecialParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _specialParameters; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { _specialParameters = value; }
        }

        /// <summary>
        /// Returns the first special parameter with that exact Name, cast to T; a type that does
        /// not fit makes the cast throw. Returns default(T) when none matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetSpecialParameter<T>(string parameterName)
        {
            foreach (var parameter in _specialParameters)
            {
                if (parameter.Name == parameterName)
                    return (T) (object) parameter;
            }

            return default(T);
        }

        /// <summary>
        /// Like GetSpecialParameter, but returns the first match's value text, or null when no name
        /// matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSpecialParameterValueString(string parameterName)
        {
            string value = null;

            foreach (var parameter in _specialParameters)
            {
                if (parameter.Name != parameterName) continue;
                value = parameter.ValueAsString;
                break;
            }

            return value;
        }

        /// <summary>
        /// Every read reruns UpdateFrequencySegments, so reading the property can change which
        /// parameters in the segments are visible and can add new ones.
        /// </summary>
        public virtual List<FrequencySegment> FrequencySegments
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                UpdateFrequencySegments();
                return _frequencySegments;
            }
            [MethodImpl(MethodImplOptions.NoInlining)] set { _frequencySegments = value; }
        }


        /// <summary>
        /// Rebuilds the per-segment parameter list from the special parameters whose value is the
        /// SpecialValuesEnum.Param marker. Only those become visible in each segment, and every
        /// other segment parameter is hidden. Nothing happens until segments have been assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateFrequencySegments()
        {
            Dictionary<string, IDeviceParameter> specialParametersDictionary;

            if (_frequencySegments == null)
                return;

            if (SpecialParameters == null) return;

            specialParametersDictionary = new Dictionary<string, IDeviceParameter>();
            IDeviceParameter specialParameter = null;

            // Only special parameters currently set to the Param marker take part. Each is copied
            // with its value cleared, so a new segment does not inherit the marker as its value.
            foreach (var p in SpecialParameters)
            {
                if (p.ValueAsString != SpecialValuesEnum.Param.ToString())
                    continue;

                specialParameter = p.GetCopy(false);
                specialParameter.ValueAsString = null;

                // Keys are parameter Ids, not Names; segments are matched by Id as well.
                specialParametersDictionary.Add(p.Id, specialParameter);
            }

            foreach (var segment in _frequencySegments)
            {
                if (segment.Parameters == null)
                    segment.Parameters = new List<IDeviceParameter>();

                var parametersDictionary = segment.GetParameterIdsDictionary();

                // Everything is hidden first. A parameter that is no longer marked Param
                // disappears from every segment but keeps the value stored there.
                foreach (var keyValuePair in parametersDictionary)
                {
                    keyValuePair.Value.IsVisible = false;
                }

                foreach (var keyValuePair in specialParametersDictionary)
                {
                    // An existing segment parameter keeps its own value and is only made visible;
                    // a missing one gets a fresh cleared copy.
                    if (parametersDictionary.ContainsKey(keyValuePair.Key))
                    {
                        specialParameter = parametersDictionary[keyValuePair.Key];
                    }
                    else
                    {
                        specialParameter = keyValuePair.Value.GetCopy(false);
                        segment.Parameters.Add(specialParameter);
                    }

                    specialParameter.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// For a concrete driver C derived from an intermediate driver class B, this is B, which
        /// then keys DeviceParameters.
        /// </summary>
        public virtual Type DeviceType => GetType().BaseType;

        public virtual DALTALIX_VERSION DaltalixVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _daltalixVersion; }
            [MethodImpl(MethodImplOptions.NoInlining)] protected set { _daltalixVersion = value; }
        }


        /// <summary>
        /// Setting this copies the info into the parameters. Model always overwrites Models;
        /// Address and Slot change only when both parameter and info value exist; ServerAddress is
        /// overwritten even with null.
        /// </summary>
        public virtual DeviceInfo DeviceInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return deviceInfo; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set
            {
                deviceInfo = value;

                Models.ValueAsString = deviceInfo.Model;


                if (Interface != null)
                    Interface.ValueAsString = deviceInfo.Interface.ToString();

                if (Address != null && deviceInfo.Address != null)
                    Address.ValueAsString = deviceInfo.Address;

                ServerAddress.ValueAsString = deviceInfo.ServerAddress;

                if (Slot != null && deviceInfo.Slot != null)
                    Slot.ValueAsString = deviceInfo.Slot;
            }
        }

        protected FrequencyRange FrequencyRange => DeviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);

        /// <summary>
        /// E.g. an interface set to None gives false; Connect then returns without opening anything
        /// and PreInit skips identification.
        /// </summary>
        protected bool IsConnectionCapable =>
            Address != null && Interface != null && Interface.Magnitude.Value != Interfaces.None;

        /// <summary>
        /// These four handlers are copied onto the connection in Connect, so changing one takes
        /// effect at the next Connect.
        /// </summary>
        public IStbHandler QuestionableStatusHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        public IStbHandler OutputQueueHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        public IStbHandler EventStatusHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        public IStbHandler OperationStatusHandler { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        public virtual String InstanceId => _instanceId.ToString();

        /// <summary>
        /// Five fields joined by ";": type name, model, interface, address, server address. A null
        /// field adds nothing, e.g. "Analyzer;M1;GPIB0;20;" when there is no server address.
        /// </summary>
        public virtual String DeviceId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var builder = new StringBuilder();
                builder.Append(DeviceTypeName).Append(";")
                    .Append(Models.ValueAsString).Append(";")
                    .Append(Interface != null ? Interface.ValueAsString : null).Append(";")
                    .Append(Address != null ? Address.ValueAsString : null).Append(";")
                    .Append(ServerAddress != null ? ServerAddress.ValueAsString : null);

                return builder.ToString();
            }
        }

        public virtual Boolean Demo
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return demo; }
            [MethodImpl(MethodImplOptions.NoInlining)] protected set { demo = value; }
        }

        public virtual Boolean Manual
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _manual; }
            [MethodImpl(MethodImplOptions.NoInlining)] protected set { _manual = value; }
        }

        public virtual DeviceParameters DeviceParameters => _deviceParameters;

        /// <summary>
        /// The connection object is kept after Close, so IsConnected then depends on what the
        /// connection reports. A wrapped driver loses its communication object until the next
        /// Connect.
        /// </summary>
        public virtual void Disconnect()
        {
            _connection?.Close();
            if (WrappedDaltalix10Driver != null)
            {
                WrappedDaltalix10Driver.Comm = null;
            }
        }

        public virtual void Deinit()
        {
           Disconnect();
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public virtual void Stop()
        {
        }

        /// <summary>
        /// The first id handed out is 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetNextInstanceId()
        {
            lock (_instanceIdCounterLockObject)
            {
                _instanceIdCounter++;
            }

            return _instanceIdCounter;
        }

        /// <summary>
        /// Parameters without a matching setter are skipped silently. An exception thrown inside
        /// the setter reaches the caller wrapped in a TargetInvocationException by
        /// MethodInfo.Invoke.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetParameterValue(
            DeviceDriver driver,
            IDeviceParameter parameter)
        {
            MethodInfo setter;

            setter = driver.GetParameterSetterMethod(parameter);

            if (setter == null) return;

            setter.Invoke(driver, new object[] {parameter});
        }

        /// <summary>
        /// A wrapped single-frequency legacy driver gets the whole collection in one call,
        /// invisible entries included. Any other driver gets one setter call per visible parameter,
        /// in collection order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CallParameterValuesSetters(
            DeviceDriver driver,
            ICollection<IDeviceParameter> parameters)
        {
            if (driver == null) return;

            if (driver is IDaltalix10SingleFrequencyDriverWrapper)
            {
                ((IDaltalix10SingleFrequencyDriverWrapper)driver).SetParameterValues(parameters);

                return;
            }

            foreach (var parameter in parameters)
            {
                if (!parameter.IsVisible) continue;

                SetParameterValue(driver, parameter);
            }
        }

        /// <summary>
        /// First applies the visible parameters of the first segment containing the frequency, then
        /// every special parameter set to the Param marker that also lists the marker among its
        /// predefined values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFrequencyDependentSpecialParameters(
            FrequencyMagnitude frequency,
            DeviceDriver driver)
        {
            double frequencyValue;
            List<FrequencySegment> frequencySegments;

            if (frequency == null)
                return;

            if (driver == null)
                return;

            frequencySegments = driver.FrequencySegments;

            if (frequencySegments == null)
                return;

            frequencyValue = frequency.DoubleValueInDefaultUnit;

            foreach (var frequencySegment1 in driver.FrequencySegments)
            {
                // Both bounds are inclusive, so with segments 1–2 GHz and 2–3 GHz a frequency of 2
                // GHz matches only the first, thanks to the break below. Because the test is
                // negated, a NaN frequency matches no segment.
                if (!(frequencyValue >= frequencySegment1.Start.Magnitude.DoubleValueInDefaultUnit) ||
                    frequencyValue > frequencySegment1.Stop.Magnitude.DoubleValueInDefaultUnit)
                    continue;

                foreach (var devicParameter in frequencySegment1.Parameters)
                {
                    if (!devicParameter.IsVisible)
                        continue;

                    SetParameterValue(driver, devicParameter);
                }

                break;
            }

            if (driver.SpecialParameters == null)
                return;

            foreach (var s_parameter in driver.SpecialParameters)
            {
                if (s_parameter.PredefinedValues == null)
                    continue;

                if (!s_parameter.PredefinedValues.Contains(SpecialValuesEnum.Param.ToString()))
                    continue;

                if (s_parameter.ValueAsString != SpecialValuesEnum.Param.ToString())
                    continue;

                SetParameterValue(driver, s_parameter);
            }
        }


        /// <summary>
        /// Copies values by name into this driver's existing parameters. Unknown names are ignored,
        /// and no setter method is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetParameters(List<IDeviceParameter> parameters)
        {
            for (var i = 0; i < parameters.Count; i++)
            {
                var deviceParameter = DeviceParameters.Get(parameters[i].Name);
                if (deviceParameter != null)
                    deviceParameter.ValueAsString = parameters[i].ValueAsString;
            }
        }

        /// <summary>
        /// Float formatting follows the current culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return DeviceTypeName + " v" + Version;
        }

        /// <summary>
        /// Looks the parameter up in the segment for this driver's DeviceType and returns its value
        /// in default units as text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetParameterValue(
            FrequencySegment segment,
            String name)
        {
            return segment.GetParameter(name, DeviceType, 0).ValueInDefaultUnitsAsString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IDeviceParameter GetParameter(
            FrequencySegment segment,
            String name)
        {
            return segment.GetParameter(name, DeviceType, 0);
        }

        /// <summary>
        /// Same as the name lookup, but finds the segment parameter by its type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetParameterValue(
            FrequencySegment segment,
            Type parameterType)
        {
            return segment.GetParameter(parameterType, DeviceType, 0).ValueInDefaultUnitsAsString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double StringToDouble(string val)
        {
            return Utils.StringToDouble(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static decimal StringToDecimal(string val)
        {
            return Utils.StringToDecimal(val);
        }

        /// <summary>
        /// A null argument throws InvalidOperationException at the cast to double.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DoubleToString(decimal? val)
        {
            return Utils.DoubleToString((double) val);
        }

        /// <summary>
        /// Looks for a public method named "Set" plus the cleaned name with exactly one
        /// IDeviceParameter argument; the match is case-sensitive. A null result means the
        /// parameter has no setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected MethodInfo GetParameterSetterMethod(IDeviceParameter param)
        {
            string name;

            name = param.Name;
            /** Remove all spaces, dots and dashes from the parameter name. */
            name = name.Replace(" ", "");
            name = name.Replace(".", "");
            name = name.Replace("-", "");
            return
                GetType().GetMethod(SETTER_METHOD_PREFIX + name, new[] {typeof(IDeviceParameter)});
        }

        /// <summary>
        /// Looks up Init by name alone and invokes it without arguments, so it expects a public
        /// parameterless Init. If none is found, nothing happens.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallInitMethod()
        {
            MethodInfo method;

            method = GetType().GetMethod(INIT_METHOD_NAME);
            if (method == null)
                return;
            method.Invoke(this, null);
        }

        /// <summary>
        /// The body is empty, so calls have no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void Print(string name, object param)
        {
        }

        /// <summary>
        /// Reads Interface and Address without null checks; Connect calls this only after
        /// IsConnectionCapable has confirmed both exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DeviceConnection CreateConnection()
        {
            var iface = Interface.Magnitude.Value;
            var resource = Address.ValueAsString;
            var serverAddr = ServerAddress?.ValueAsString;

            return new DeviceConnection(iface, resource, serverAddr);
        }

        /// <summary>
        /// Called on every Connect, including when an already open connection is reused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ConfigureConnection(DeviceConnection conn)
        {
        }

        /// <summary>
        /// Keeps an open connection if it still matches the current settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Connect()
        {
            Connect(false);
        }

        /// <summary>
        /// Reconnects when asked, or when the open session was made for another interface,
        /// address or server address than the current ones, so editing any of these in the
        /// settings takes effect on the next Connect. Any failure, including the open failure, is
        /// rethrown as an IOException that names the device.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect(bool reconnect)
        {
            try
            {
                if (!IsConnectionCapable)
                    return;

                if (_connection != null &&
                    !_connection.IsConnectionFor(Interface.Magnitude.Value, Address.ValueAsString, ServerAddress?.ValueAsString))
                    reconnect = true;

                // Read before any close, so a reconnect switches SRQ back on for the new session
                // if the old one had it enabled.
                var srqEnabled = _connection != null && _connection.IsSRQEnabled;

                if (reconnect)
                {
                    _connection?.Close();
                    _connection = null;
                }

                // Also true when a connection object exists but reports itself as not connected; a
                // new connection then replaces it.
                if (!IsConnected())
                {
                    _connection = CreateConnection();

                    try
                    {
                        _connection.Open();
                    }
                    catch (Exception e)
                    {
                        // The outer catch wraps this again, so the caller sees "Connection error
                        // …" whose inner exception is this message and whose innermost exception
                        // is the open failure.
                        throw new IOException(string.Format("Connection to {0} at {1} {2} failed.",
                            DeviceName, Interface.Magnitude.Value, Address.ValueAsString), e);
                    }

                    if (srqEnabled)
                        _connection.EnableSRQ();
                }

                // These steps run on every Connect, so the hook and the status handlers are also
                // applied to a reused connection.
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                ConfigureConnection(_connection);
                _connection.QuestionableStatusHandler = QuestionableStatusHandler;
                _connection.OutputQueueHandler = OutputQueueHandler;
                _connection.EventStatusHandler = EventStatusHandler;
                _connection.OperationStatusHandler = OperationStatusHandler;

                // Wrap the connection into the class that the legacy daltalix drivers expect for communication
                if (WrappedDaltalix10Driver != null)
                {
                    // Legacy drivers poll the status over TCPIP.
                    if (Interface.Magnitude.Value == Interfaces.TCPIP)
                        _connection.SrqMode = DeviceConnection.SRQMode.Polling;

                    // Each Connect gives the legacy driver a new wrapper around the current
                    // connection.
                    WrappedDaltalix10Driver.Comm =
                        new Daltalix10Communication(_connection);
                }
            }
            catch (Exception e)
            {
                throw new IOException("Connection error " + DeviceName, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean IsConnected()
        {
            return _connection != null && _connection.IsConnected;
        }

        /// <summary>
        /// Identifies the device and stores the result in DeviceInfo before PreInit1 runs, because
        /// the legacy PreInit1 passes that info to the wrapped driver. The legacy branch uses the
        /// Comm object that Connect assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PreInit()
        {
            DeviceInfo interfaceInfoNew = null;

            if (!IsConnectionCapable)
            {
                PreInit1();
                return;
            }

            if (WrappedDaltalix10Driver != null)
            {
                var interfaceInfo = WrappedDaltalix10Driver.QueryIDNExposed(WrappedDaltalix10Driver.Comm);

                interfaceInfoNew = new DeviceInfo
                {
                    Slot = interfaceInfo.Slot,
                    IDNResponse = interfaceInfo.IDNResponse,
                    Manufacturer = interfaceInfo.Manufacturer,
                    Model = interfaceInfo.Model,
                    SerialNo = interfaceInfo.SerialNo,
                    Version = interfaceInfo.Version
                };
            }
            else if (!(this is FieldProbeDriver) &&
                     !(this is ProbePositionerDriver))
            {
                // Field probe and probe positioner drivers are not queried; they take the
                // configured-values branch below.
                interfaceInfoNew = QueryIDN();
            }

            if (interfaceInfoNew != null)
            {
                // Interface, address and server address always come from the configuration, not
                // from the device's reply.
                if (Interface != null)
                    interfaceInfoNew.Interface = Interface.Magnitude.Value;

                if (_address != null)
                    interfaceInfoNew.Address = _address.ValueAsString;

                interfaceInfoNew.ServerAddress = _serverAddress.ValueAsString;
            }
            else
            {
                // Built from the configured interface, address, manufacturer and model.
                interfaceInfoNew = new DeviceInfo(_interface.Magnitude.Value, _address.ValueAsString,
                    Manufacturer, Models.ValueAsString);
                interfaceInfoNew.ServerAddress = _serverAddress?.ValueAsString;
            }

            // The setter writes the model the device reported into Models, replacing the
            // configured one.
            DeviceInfo = interfaceInfoNew;

            PreInit1();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PreInit1()
        {
            if (WrappedDaltalix10Driver != null)
            {
                /** Copy the driver's device description to the driver.*/
                WrappedDaltalix10Driver
                    .PreInit1Exposed(WrappedDaltalix10Description, Daltalix10ConversionUtils.Convert(deviceInfo));

                /** Remove all parameters that are not defined in the drivers description.*/
                foreach (var name in new List<string>(_deviceParameters.Parameters.Keys))
                {
                    if (!WrappedDaltalix10Description.ParametersDictionary.ContainsKey(name))
                        _deviceParameters.Remove(name);
                }

                var frequencyParameter = _deviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);
                var parameterWrapper =
                    (SettingsParameterWrapper) WrappedDaltalix10Description
                        .GetParameter(FREQUENCYRANGE);
                // Updates the range bounds with whatever the description holds after the legacy
                // pre-initialisation.
                if (frequencyParameter != null && parameterWrapper != null)
                {
                    frequencyParameter.Min.ValueAsString = parameterWrapper.Min.ToString();
                    frequencyParameter.Max.ValueAsString = parameterWrapper.Max.ToString();
                }

                parameterWrapper =
                    (SettingsParameterWrapper) WrappedDaltalix10Description.GetParameter("Model");
                // The description's Model value replaces the model that DeviceInfo set in PreInit.
                if (models != null && parameterWrapper != null)
                {
                    models.ValueAsString = (String) parameterWrapper.Value;
                }
            }
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ReadDeviceParameters()
        {
        }

        /// <summary>
        /// Sends the standard "*IDN?" identification query and parses the reply. Needs an open
        /// connection, since _connection is used without a check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual DeviceInfo QueryIDN()
        {
            string idnQuery = "*IDN?";

            _connection.Write(idnQuery, true);

            return DeviceDetector.ParseIDNString(_connection.ReadString(true));
        }

        /// <summary>
        /// Any connection error is rethrown as an IOException that names the device, with the tab
        /// replaced by a space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Write(string str)
        {
            try
            {
                _connection.Write(str, true);
            }
            catch (Exception e)
            {
                throw new IOException("Write command error " + DeviceName.Replace('\t', ' '),
                    e);
            }
        }

        /// <summary>
        /// A null command is ignored, and without a connection object nothing is sent; only errors
        /// from the connection itself are wrapped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void WriteSafe(string command)
        {
            if (command == null)
                return;

            try
            {
                _connection?.WriteSafe(command);
            }
            catch (Exception e)
            {
                throw new IOException("Write command error " + DeviceName.Replace('\t', ' '),
                    e);
            }
        }

        /// <summary>
        /// Reads count bytes and wraps any failure, a missing connection included, in an
        /// IOException naming the device.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual byte[] Read(Int32 count)
        {
            try
            {
                return _connection.Read(count);
            }
            catch (Exception e)
            {
                throw new IOException("Read error " + DeviceName, e);
            }
        }

        /// <summary>
        /// Passes false to ReadString, while QueryIDN passes true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string ReadString()
        {
            try
            {
                return _connection.ReadString(false);
            }
            catch (Exception e)
            {
                throw new IOException("Read error " + DeviceName, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual int ReadInt()
        {
            try
            {
                return _connection.ReadInt();
            }
            catch (Exception e)
            {
                throw new IOException("Read error " + DeviceName, e);
            }
        }

        /// <summary>
        /// Sends the query and returns the reply text; failures are wrapped with the device name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string QueryCommand(string query)
        {
            try
            {
                return _connection.Query(query);
            }
            catch (Exception e)
            {
                throw new IOException(
                    "Query command error " + DeviceName.Replace('\t', ' '),
                    e);
            }
        }

        /// <summary>
        /// This and the status, SRQ and buffer methods below call the connection directly, with no
        /// null check and no wrapping, so they need a prior Connect and let exceptions through
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected int ReadSTB()
        {
            return _connection.ReadSTB();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void EnableSRQ()
        {
            _connection.EnableSRQ();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void EnableSRQ(int sre, int ese)
        {
            _connection.EnableSRQ(sre, ese);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearBuffer()
        {
            _connection.ClearBuffer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSTBFilter(int val)
        {
            _connection.SetSTBFilter(val);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetSTBFilter()
        {
            return _connection.GetSTBFilter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetSRQTimeout(int sec = DEFAULT_SRQ_TIMEOUT)
        {
            _connection.SetSRQTimeout(sec);
        }

        /// <summary>
        /// Shows a message box with the model as its caption.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Test()
        {
            System.Windows.MessageBox.Show("Test not implemented", Models.ValueAsString);
        }

        /// <summary>
        ///     Gets the GUI of the drivers controller, it is a GUI with settings for the device.
        /// </summary>
        /// <returns>The GUI of the device.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Form GetControllerGui()
        {
            // Null means the driver has no settings form.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Window GetControllerGuiWpf(
            List<IDeviceParameter> measurementSettings)
        {
            // Null means the driver has no WPF settings window.
            return null;
        }

        /// <summary>
        /// GPIB and GPIB0–GPIB9 are always offered; the optional entries are appended in the order
        /// TCPIP, USB, ASRL. With addTCPIP and addASRL the list has 13 entries ending with TCPIP,
        /// ASRL. The default is GPIB.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static EnumParameter<Interfaces> CreateInterfaceParameter(
            bool addTCPIP = false, bool addUSB = false, bool addASRL = false)
        {
            string[] interfaces =
            {
                Interfaces.GPIB.ToString(),
                Interfaces.GPIB0.ToString(),
                Interfaces.GPIB1.ToString(),
                Interfaces.GPIB2.ToString(),
                Interfaces.GPIB3.ToString(),
                Interfaces.GPIB4.ToString(),
                Interfaces.GPIB5.ToString(),
                Interfaces.GPIB6.ToString(),
                Interfaces.GPIB7.ToString(),
                Interfaces.GPIB8.ToString(),
                Interfaces.GPIB9.ToString()
            };

            if (addTCPIP)
            {
                string[] tmp = new string[interfaces.Length + 1];
                Array.Copy(interfaces, tmp, interfaces.Length);
                tmp[interfaces.Length] = Interfaces.TCPIP.ToString();
                interfaces = tmp;
            }

            if (addUSB)
            {
                string[] tmp = new string[interfaces.Length + 1];
                Array.Copy(interfaces, tmp, interfaces.Length);
                tmp[interfaces.Length] = Interfaces.USB.ToString();
                interfaces = tmp;
            }

            if (addASRL)
            {
                string[] tmp = new string[interfaces.Length + 1];
                Array.Copy(interfaces, tmp, interfaces.Length);
                tmp[interfaces.Length] = Interfaces.ASRL.ToString();
                interfaces = tmp;
            }

            return new EnumParameter<Interfaces>(Interfaces.GPIB, interfaces);
        }

        /// <summary>
        /// Name-based value lookup over a parameter collection handed to the constructor.
        /// </summary>
        protected class Params
        {
            private readonly ICollection<IDeviceParameter> _parameters;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Params(ICollection<IDeviceParameter> parameters)
            {
                _parameters = parameters;
            }

            /// <summary>
            /// Returns the first matching parameter's value text, or null when no name matches.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public string GetValue(string name)
            {
                string value = null;

                foreach (var parameter in _parameters)
                {
                    if (parameter.Name != name) continue;
                    value = parameter.ValueAsString;
                    break;
                }

                return value;
            }
        }


        /// <summary>
        /// DaltalixVersion reports C10 for wrapped legacy drivers and C11 otherwise; this class
        /// never assigns All.
        /// </summary>
        [Serializable]
        [DataContract(Name="DALTALIX_VERSION")]
        public enum DALTALIX_VERSION
        {
            [EnumMember]
            C10 = 10,
            [EnumMember]
            C11 = 11,
            [EnumMember]
            All = 0
        }
    }
}
