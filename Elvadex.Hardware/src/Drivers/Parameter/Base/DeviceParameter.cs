/*
 * Generic base for a device setting that holds a typed value, its Min/Max limits and a list of
 * preset strings, and tells subscribers when the value changes. The Magnitude and SpecialValue
 * setters and TrySetSpecialValue all notify listeners through NotifyValueChangeListeners, which
 * stays silent while EventsEnabled is false. Text input goes through the abstract ValueAsString
 * that subclasses implement. SynchronizeRange, IntersectRange and RangeString read or adjust the
 * limits, and the Id combines DeviceType, DeviceTypeIndex and Name.
 */
#pragma warning disable CS0414

using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public abstract partial class DeviceParameter<T> : IDeviceParameter where T : IValue, IComparable<T>
    {
        /// <summary>
        /// Changed only through IsLocked, which ignores every write while CantBeLocked is true.
        /// </summary>
        [DataMember]
        private bool _isLocked;
        /// <summary>
        /// Has no DataMember of its own; it is serialized through the Magnitude property.
        /// </summary>
        private T _magnitude = default(T);


        [DataMember]
        protected string[] _predefinedValues;

        /// <summary>
        /// Holds a preset string picked by TrySetSpecialValue, in which case _magnitude is reset to
        /// default.
        /// </summary>
        private object _specialValue;

        [DataMember]
        protected string name;

        [DataMember]
        public T Min { get; set; }

        [DataMember]
        public T Max { get; set; }

        

        [DataMember]
        public bool IsNullValueAllowed { get; set; }

        [DataMember]
        public bool IgnoreAtInitParameterChangedCheck { get; set; } = false;

        /// <summary>
        /// Every constructor chains here, so IsVisible, EventsEnabled and CanHaveCustomValue start
        /// true and the other flags start false.
        /// </summary>
        protected DeviceParameter()
        {
            IsVisible = true;
            EventsEnabled = true;
            CanHaveCustomValue = true;
        }

        protected DeviceParameter(string[] predefinedValues) : this()
        {
            _predefinedValues = predefinedValues;
        }

        /// <summary>
        /// Text form used by the drivers: the limits first, then the presets, and the value last
        /// through ValueAsString, so it is range-checked or taken as a preset.
        /// </summary>
        protected DeviceParameter(string name, string value, T min, T max, string[] predefinedValues) : this()
        {
            // The field is written directly, so the Name fallback to the type name applies only
            // when null is passed.
            this.name = name;
            Min = min;
            Max = max;
            PredefinedValues = predefinedValues;
            ValueAsString = value;
        }

        protected DeviceParameter(T min, T max) : this()
        {
            Min = min;
            Max = max;
        }

        protected DeviceParameter(T min, T max, string[] predefinedValues) : this()
        {
            // The backing field is written directly, so an override of PredefinedValues is not
            // called here, unlike in the text constructor.
            _predefinedValues = predefinedValues;
            Max = max;
            Min = min;
        }

        protected DeviceParameter(string name, T magnitude, T min, T max) : this()
        {
            this.name = name;
            Max = max;
            Min = min;
            // This goes through the setter, but no listener can be attached yet, so nothing is
            // notified.
            Magnitude = magnitude;
        }

        protected DeviceParameter(string name, T magnitude, T min, T max, string[] predefinedValues) : this()
        {
            this.name = name;
            _predefinedValues = predefinedValues;
            Max = max;
            Min = min;
            Magnitude = magnitude;
        }

        [DataMember]
        public T Magnitude
        {
            get { return _magnitude; } 
            set
            {
                // A null replacing a null is not a change and raises no event.
                if (_magnitude == null && value == null)
                    return;

                // Values are compared by their ToString text, so a new instance whose text matches
                // the current one is dropped without notifying.
                if (_magnitude != null && value != null && _magnitude.ToString() == value.ToString())
                    return;

                _magnitude = value;
                NotifyValueChangeListeners();
            }
        }

        [DataMember]
        public object SpecialValue
        {
            get { return _specialValue; }
            set
            {
                // Same rule as Magnitude: equal null or equal ToString text means no change and no
                // event.
                if (value == null && _specialValue == null)
                    return;

                if (value != null && _specialValue != null && _specialValue.ToString() == value.ToString())
                    return;

                _specialValue = value;
                NotifyValueChangeListeners();
            }
        }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public bool CantBeLocked { get; set; }

        public IValue ParameterValue
        {
            get { return Magnitude; }
            // A value whose runtime type is not T throws InvalidCastException.
            set { Magnitude = (T) value; }
        }

        

        public event DeviceParameterValueChanged ParameterValueChanged;

        public void AddValueChangedListener(DeviceParameterValueChanged listener)
        {
            // Removing the listener first means adding it twice leaves it subscribed once and
            // called once per change.
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged -= listener;
            }

            ParameterValueChanged += listener;
        }

        public bool HasValueChangeListeners => ParameterValueChanged != null;

        public Delegate[] ParameterValueChangedListeners()
        {
            // Returns null, not an empty array, when no listener is attached.
            return ParameterValueChanged?.GetInvocationList();
        }

        [DataMember]
        public bool CanHaveCustomValue { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public bool IsReadonly { get; set; }

        public bool EventsEnabled
        {
            get { return _eventsEnabled; }
            set { _eventsEnabled = value; }
        }

        public bool IsLocked
        {
            get { return _isLocked; } 
            set
            {
                // When CantBeLocked is set, both locking and unlocking are ignored.
                if (CantBeLocked)
                    return;

                _isLocked = value;
            }
        }

        [DataMember]
        private bool _eventsEnabled;

        public void NotifyValueChangeListeners()
        {
            // With events disabled the new value is still stored; only the notification is
            // skipped.
            if (!EventsEnabled)
                return;

            ParameterValueChanged?.Invoke(this);
        }

        public virtual string[] PredefinedValues   
        {
            get { return _predefinedValues; }
            set { _predefinedValues = value; }
        }

        /// <summary>
        /// Rewrites the array in place as the parsed number, then a space and the unit if one is
        /// found, and leaves entries with no readable number unchanged.
        /// </summary>
        protected void FixPredefinedValues(string[] predefinedValues)
        {
            if(predefinedValues != null)
                for (int f = 0; f < predefinedValues.Length; f++)
                {
                    string fullString = predefinedValues[f];
                    decimal? val = AbstractMagnitude<object, object>.GetValue(fullString);
                    if (val == null)
                        continue;

                    string unitStr = AbstractMagnitude<object, object>.GetUnit(fullString);
                    if (unitStr != null)
                        predefinedValues[f] = val.ToString() + " " + unitStr;
                    else
                        predefinedValues[f] = val?.ToString() ?? "";
                }
        } 

        public abstract string ValueAsString
        {
            get; set;
        }

        public abstract string ValueInDefaultUnitsAsString { get; }

        string IDeviceParameter.DeviceType
        {
            get { return DeviceType; }
            set { DeviceType = value; }
        }

        public int DeviceTypeIndex { get; set; }

        public string DevicesSetupPositionName { get; set; }

        public virtual string Name
        {
            // Falls back to the runtime class name and caches it in the serialized field.
            get { return name ?? (name = GetType().Name); }
        }

        public Type ParameterType
        {
            get { return typeof (T); }
        }

        public string Id
        {
            // For example, DeviceType "Gen" with index 2 and Name "Freq" gives "Gen2:Freq"; index
            // 0 gives "Gen:Freq".
            get { return DeviceType + (DeviceTypeIndex == 0 ? "" : DeviceTypeIndex.ToString()) + ":" + Name; }
        }

        public IDeviceParameter GetCopy(bool includeHandlers = false)
        {
            return this.Copy(includeHandlers);
        }

        public virtual void SynchronizeRange(IDeviceParameter param)
        {
            // A parameter of another value type throws InvalidCastException.
            DeviceParameter<T> devParam = (DeviceParameter<T>) param;
            Min = devParam.Min;
            Max = devParam.Max;
            // Copies the other parameter's limits and presets but not its value; null presets
            // become an empty array.
            PredefinedValues = devParam.PredefinedValues ?? new string[0];
        }

        /// <summary>
        /// Narrows the limits to the part both parameters allow.
        /// </summary>
        public virtual void IntersectRange(IDeviceParameter param)
        {
            DeviceParameter<T> devParam = (DeviceParameter<T>) param;
            // A null limit counts as unbounded, so the stricter non-null limit wins: own 0 to 10
            // intersected with 2 to 15 becomes 2 to 10.
            if (devParam.Min != null && (Min == null || Min.CompareTo(devParam.Min) < 0))
                Min = devParam.Min;
            if (devParam.Max != null && (Max == null || Max.CompareTo(devParam.Max) > 0))
                Max = devParam.Max;
        }

        public virtual string RangeString
        {
            get
            {
                // Returns null if either limit is missing or its text has no number the magnitude
                // parser can read.
                if (Min != null && Max != null)
                {
                    string val = Utils.FixDecimalSeparatorInTheString(Min.ToString());
                    string maxVal = Utils.FixDecimalSeparatorInTheString(Max.ToString());

                    decimal? x = AbstractMagnitude<object, object>.GetValue(val);
                    if (x.HasValue)
                    {
                        string minValue = Format.FormatNumber(x, 3, false);
                        String unit = AbstractMagnitude<object, object>.GetUnit(val);

                        x = AbstractMagnitude<object, object>.GetValue(maxVal);
                        if (x.HasValue)
                        {
                            string maxValue = Format.FormatNumber(x, 3, false);
                            String maxUnit = AbstractMagnitude<object, object>.GetUnit(maxVal);
                            
                            // The unit follows each number with no space, and the two ends are
                            // joined by " - ", the separator the setter splits on.
                            return minValue + unit + " - " + maxValue + maxUnit;
                        }
                        else
                            return null;
                    }
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Without both limits the input is ignored silently, before it is checked for the
                // separator.
                if (Min == null || Max == null)
                    return;

                int separatorIndex = value.IndexOf(" - ");
                if (separatorIndex == -1)
                    throw new ArgumentException(value + " is not range string.");

                // Splits only at the first " - ", and FromString receives each half trimmed.
                var values = new[] {value.Substring(0, separatorIndex), value.Substring(separatorIndex + 3)};
                // The text is parsed through the instance read from Min, and the second half
                // through the one read from Max.
                T magnitude = Min;
                magnitude.FromString(values[0].Trim());

                magnitude = Max;
                magnitude.FromString(values[1].Trim());
            }
        }

        public override string ToString()
        {
            // Shows the value in default units, as defined by the subclass.
            return ValueInDefaultUnitsAsString;
        }

        protected bool TrySetSpecialValue(string value)
        {
            if (PredefinedValues == null)
                return false;

            foreach (string predefinedValue in PredefinedValues)
            {
                // Needs an exact, case-sensitive match with one of the presets.
                if (value != predefinedValue)
                    continue;

                // The fields are written directly instead of through the setters, so one change
                // fires exactly one notification.
                _magnitude = default(T);
                _specialValue = value;
                NotifyValueChangeListeners();
                return true;
            }

            return false;
        }
    }
}
