/*
 * Holds the settings of a height scan (start, stop and step distances, scan type and polarization)
 * as a data-contract serializable parameter. The constructor builds each parameter from plain
 * arguments. The value properties read those parameters back in centimetres. Check rejects missing
 * parameters or a start that is not below stop.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [DataContract]
    [Serializable]
    public class HeightScan : DeviceParameterRange<Hardware.Drivers.Parameter.DistanceRange>
    {
        [DataMember]
        private PolarizationParameter _polarization;

        [DataMember]
        private EnumParameter<HeightScanType> _scanType;

        [DataMember]
        private Hardware.Drivers.Parameter.DistanceRange _step;

        public HeightScan(DistanceMagnitude start, DistanceMagnitude stop, DistanceMagnitude step,
            HeightScanType scanType, PolarizationParameter polarization = null)
        {
            // Start and Stop both take start..stop as their bounds, so each is limited to the
            // requested interval.
            Start = new Hardware.Drivers.Parameter.DistanceRange("Start", start, new DistanceMagnitude(start), new DistanceMagnitude(stop));
            Stop = new Hardware.Drivers.Parameter.DistanceRange("Stop", stop, new DistanceMagnitude(start), new DistanceMagnitude(stop));
            // Discrete is only the initial value. Setting ValueAsString to the enum name then
            // selects the requested scan type from the listed names.
            ScanType = new EnumParameter<HeightScanType>(HeightScanType.Discrete, Enum.GetNames(typeof(HeightScanType)))
            {
                ValueAsString = scanType.ToString()
            };
            // Step gets no bounds, only a list of predefined string values.
            Step = new Hardware.Drivers.Parameter.DistanceRange("Step", step, null, null) { PredefinedValues = new[] { "5cm", "10cm", "20cm", "50cm" } };

            // A null polarization is replaced by a new PolarizationParameter, so PolarizationValue
            // and Polarization never read a null field.
            _polarization = polarization ?? new PolarizationParameter();
        }

        /// <summary>
        /// Each value property reports centimetres, so a start given as 1 m reads as 100.
        /// </summary>
        public decimal? StartValue => Start.Magnitude.GetValue(DistanceUnit.cm);

        public decimal? StopValue => Stop.Magnitude.GetValue(DistanceUnit.cm);

        public decimal? StepValue => Step.Magnitude.GetValue(DistanceUnit.cm);

        public string PolarizationValue => _polarization.Magnitude.Value;

        public PolarizationParameter Polarization => _polarization;

        public Hardware.Drivers.Parameter.DistanceRange Step { get => _step; set => _step = value; }

        public EnumParameter<HeightScanType> ScanType { get => _scanType; set => _scanType = value; }

        /// <summary>
        /// Only presence and order are checked; the step is not compared with the range. Equal
        /// ends, such as 50 cm and 50 cm, throw.
        /// </summary>
        public void Check()
        {
            if (Start == null || Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");

            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            if (_step == null || _step.Magnitude == null)
                throw new InvalidParameterException("Step must be set");

            var start = Start.Magnitude.GetValue(DistanceUnit.cm);
            var stop = Stop.Magnitude.GetValue(DistanceUnit.cm);

            if (start >= stop)
                throw new InvalidParameterException("Start must be less than Stop");
        }
    }
}
