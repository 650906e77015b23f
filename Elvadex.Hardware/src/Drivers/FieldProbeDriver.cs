/*
 * Defines the data produced by a field probe readout and an abstract driver base that concrete
 * probe drivers extend. FieldProbeOutput holds one reading's x, y, z and total magnitudes plus an
 * optional range label, and FieldProbeOutPutDataset wraps a list of readings for data contract
 * serialization. FieldProbeDriver leaves sensor listing, frequency setting, reading and axis
 * angles to subclasses. It builds probe descriptions from the sensor list, reads the selected
 * probe from the device parameters, and keeps one testing window per driver that Deinit closes.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Gui;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    [DataContract]
    public class FieldProbeOutput
    {
        /// <summary>
        /// Creates a new field probe output object with given values for x, y, z and total.
        /// </summary>
        /// <param name="x">the value of the measured x component</param>
        /// <param name="y">the value of the measured y component</param>
        /// <param name="z">the value of the measured z component</param>
        /// <param name="total">the value of the measured total</param>
        public FieldProbeOutput(FieldStrengthMagnitude x, FieldStrengthMagnitude y,
                                FieldStrengthMagnitude z, FieldStrengthMagnitude total, String range = null)
        {
            X = x;
            Y = y;
            Z = z;
            Total = total;
            // Range is null when the caller omits it, so consumers must accept a missing range.
            Range = range;
        }

        /// <summary>
        /// The X-Axsis component of the measured field strength.
        /// </summary>
        [DataMember]
        public FieldStrengthMagnitude X { get; private set; }

        /// <summary>
        /// The Y-Axsis component of the measured field strength.
        /// </summary>
        [DataMember]
        public FieldStrengthMagnitude Y { get; private set; }

        /// <summary>
        /// The Z-Axsis component of the measured field strength.
        /// </summary>
        [DataMember]
        public FieldStrengthMagnitude Z { get; private set; }

        /// <summary>
        /// The total field strength measured.
        /// </summary>
        [DataMember]
        public FieldStrengthMagnitude Total { get; private set; }

        /// <summary>
        /// Provides the measured field strength range.
        /// </summary>
        [DataMember]
        public String Range { get; private set; }

        public override string ToString()
        {
            // Range is not part of this text, and a null component throws here because each
            // ValueAsString is read directly.
            return "x=" + X.ValueAsString + " y=" + Y.ValueAsString + " z=" + Z.ValueAsString
                + " total=" + Total.ValueAsString;
        }
    }

    [Serializable]
    [DataContract]
    public class FieldProbeOutPutDataset
    {
        private List<FieldProbeOutput> _probeOutputs;

        [DataMember]
        public List<FieldProbeOutput> ProbeOutputs
        {
            get { return _probeOutputs; }
            protected set { _probeOutputs = value; }
        }
        public FieldProbeOutPutDataset(List<FieldProbeOutput> probeOutputs)
        {
            // Null is rejected so ProbeOutputs is non-null after construction; an empty list is
            // accepted.
            if (probeOutputs == null)
                throw new ArgumentNullException(nameof(probeOutputs));
            _probeOutputs = probeOutputs;
        }
    }

    public class ProbeDescription
    {
        public ProbeDescription(string sensor, string probe, FieldProbeSpecification probeSpecification)
        {
            Sensor = sensor;
            Probe = probe;
            ProbeSpecification = probeSpecification;
        }

        /// <summary>
        /// This reads through ProbeSpecification, so a description built with a null specification
        /// fails on this property rather than at construction.
        /// </summary>
        public string Manufacturer => ProbeSpecification.Manufacturer;
        public string Sensor { get; }
        public string Probe { get; }
        public FieldProbeSpecification ProbeSpecification { get; }
    }

    public abstract class FieldProbeDriver : DeviceDriver
    {
        /// <summary>
        /// The display name of the field adjustment driver.
        /// </summary>
        public const string Displayname = "Field Probe Readout";
        private Parameter.FieldAxis _measurementAxis;
        protected Elvadex.Hardware.Gui.FieldProbeTestingWindow _probeTestingWindow;

        public abstract FieldProbe.SensorsList GetSensorsList();
        protected FieldProbeDriver() : base()
        {
        }

        protected FieldProbeDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver)
        {
        }

        public override String DeviceTypeName
        {
            //overwrite if you want
            get { return Displayname; }
        }
        /// <summary>
        /// The default reports no status by returning null.
        /// </summary>
        public virtual string CheckStatus()
        {
            return null;
        }

        public abstract void SetFrequency(FrequencyMagnitude magnitude);
        protected virtual void SelectedProbeChanged(IDeviceParameter frequencyRangeParam)
        {
            // The parameter is only logged; the new bounds come from the selected Probe, not from
            // this parameter.
            Console.WriteLine("frequencyRange set to: "+frequencyRangeParam.ValueAsString);

            // With no probe selected, the null-conditional gives null for both Min and Max, which
            // clears the range.
            FrequencyRange.Min = Probe?.FrequencyRange.Min;
            FrequencyRange.Max = Probe?.FrequencyRange.Max;
        }

        public List<ProbeDescription> GetProbeSensorDescription()
        {
            List<ProbeDescription> probeListDescriptor = new List<ProbeDescription>();
            foreach (var probeSpearification in GetSensorsList().GetList())
            {
                // An integrated probe gives one description per specification, with a null sensor
                // and the specification's model as probe. Otherwise each specification is crossed
                // with every predefined model, using its own model as the sensor, so 2
                // specifications and 3 models give 6 descriptions.
                if (ProbeSensorType == ProbeSensorType.Integrated)
                {
                    probeListDescriptor.Add(new ProbeDescription(null, probeSpearification.Model, probeSpearification));
                }
                else
                {
                    foreach(var probeModel in Models.PredefinedValues)
                    {
                        probeListDescriptor.Add(new ProbeDescription(probeSpearification.Model, probeModel, probeSpearification));
                    }
                }
            }

            return probeListDescriptor;
        }

        private ProbeSensorType prvSondenType;
        public virtual ProbeSensorType ProbeSensorType
        {
            get => prvSondenType;
            protected set => prvSondenType = value;
        }


        public virtual FieldProbeSpecification Probe
        {
            // If the parameter lookup gives null, Probe is null too, which SelectedProbeChanged
            // relies on.
            get { return DeviceParameters.Get<FieldProbeSpecsValueParameter>(nameof(Probe))?.Magnitude.Value; }
        }

        public void SetProbeByName(String model)
        {
            // Unlike the getter, this has no null check, so the parameter must exist. Turning the
            // name into a specification is left to the parameter's ValueAsString setter.
            DeviceParameters.Get<FieldProbeSpecsValueParameter>(nameof(Probe)).ValueAsString = model;
        }

        public abstract FieldProbeOutput ReadData();

        public virtual void Init()
        {
        }

        public abstract AngleMagnitude GetAxisAngle(FieldAxis axis);

        /// <summary>
        /// These setters do nothing by default, so a driver that does not override one ignores that
        /// setting.
        /// </summary>
        public virtual void SetNrReads(IDeviceParameter nrReads)
        {
        }

        public virtual void SetFspan(FrequencyParameter FspanParam)
        {
        }

        public virtual void SetRBW(FrequencyParameter spanParam)
        {
        }

        public virtual void SetNrFreq(IDeviceParameter curFreq)
        {
        }

        /// <summary>
        /// The default only stores the axis in the field; nothing here sends it to the device.
        /// </summary>
        public virtual FieldAxis FieldAxisToMeasure
        {
            get
            {
                return _measurementAxis;
            }
            set
            {
                _measurementAxis = value;
            }
        }

        public override Window GetControllerGuiWpf(List<IDeviceParameter> measurementSettings)
        {
            // A new window is made when none exists or the previous one is no longer loaded, and
            // that stale window is closed first. A loaded window is reused as is, so
            // measurementSettings passed on later calls are not applied to it.
            if (_probeTestingWindow == null || !_probeTestingWindow.IsLoaded)
            {
                _probeTestingWindow?.Close();
                _probeTestingWindow = new FieldProbeTestingWindow(this, measurementSettings);
            }

            return _probeTestingWindow;
        }

        public virtual void SetRange(IDeviceParameter param)
        {

        }
        public override void Deinit()
        {
            base.Deinit();
            // Clearing the field after closing makes the next GetControllerGuiWpf call build a
            // fresh window.
            _probeTestingWindow?.Close();
            _probeTestingWindow = null;
        }
    }
}
