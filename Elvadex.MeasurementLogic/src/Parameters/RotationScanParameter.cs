/*
 * Describes one rotation scan as degree-based parameters: start, stop, step, scan type, offsets
 * around the movement, setup corrections and interpolation. The constructor builds each parameter
 * with defaults and preset strings, and the data members carry them through DataContract
 * serialization. Movement offsets and per-plane setup corrections are created on first read when
 * their fields are null. Run Check before StartValue, StopValue or StepValue, because those read
 * Start, Stop and Step without guards.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class RotationScanParameter : DeviceParameterRange<AngleRange>
    {
        [DataMember] private EnumParameter<RotationScanType> _scanType;
        [DataMember] private AngleRange _step;
        /// <summary>
        /// Backs the obsolete SpeedUpOffset property but stays a data member, so it is still
        /// serialized with the rest.
        /// </summary>
        [Obsolete] [DataMember] private AngleRange _offset;
        [DataMember] private AngleRange _movementStartOffset;
        [DataMember] private AngleRange _movementEndOffset;
        [DataMember] private string _lastMovementOffsetCalibrationTag;
        [DataMember] private AngleRange _setupCorrection;
        [DataMember] private AngleRange _setupCorrectionHPlane;
        [DataMember] private AngleRange _setupCorrectionEPlane;
        [DataMember] private AngleRange _interpolation;

        public RotationScanParameter(AngleMagnitude start, AngleMagnitude stop, AngleMagnitude step) : this(start, stop, step, RotationScanType.Continuous)
        {
        }

        public RotationScanParameter(AngleMagnitude start, AngleMagnitude stop, AngleMagnitude step,
            RotationScanType scanType) : base()
        {
            TypeDescriptor.AddAttributes(this, new TypeConverterAttribute(typeof(ExpandableObjectConverter)));

            // This assignments are necessary to restore the default converter
            Start = new AngleRange("Start", start);
            Stop = new AngleRange("Stop", stop);

            // Step, both movement offsets and Interpolation receive start and stop as extra
            // arguments, while Start, Stop and SetupCorrection do not.
            Step = new AngleRange("Step", step, start, stop);

            SpeedUpOffset = new AngleRange("Speed Up Offset", new AngleMagnitude(0), start, stop);
            SpeedUpOffset.PredefinedValues = new[] {SpecialValuesEnum.Auto.ToString()};
            // Auto is the only preset offered here, and the value is then set from that preset
            // string after construction with zero.
            SpeedUpOffset.ValueAsString = SpecialValuesEnum.Auto.ToString();

            MovementStartOffset = new AngleRange("Movement Start Offset", new AngleMagnitude(0), start, stop);
            MovementEndOffset = new AngleRange("Movement End Offset", new AngleMagnitude(0), start, stop);

            SetupCorrection = new AngleRange("Setup Correction", new AngleMagnitude(0));
            // SetupCorrection also supplies the initial value that the H-plane and E-plane
            // corrections copy when they are first read.
            SetupCorrection.PredefinedValues = new[] {"0°", "90°"};

            // Defaults to 1°, and the presets pair the special value None with fixed degree
            // choices.
            Interpolation = new AngleRange("Deg. Interpolation", new AngleMagnitude(1), start, stop);
            Interpolation.PredefinedValues = new[] {SpecialValuesEnum.None.ToString(), "1°", "2°", "5°", "10°"};

            // The parameter starts at Discrete with every RotationScanType name as a choice. The
            // requested type is then applied by name, so the three-argument constructor ends up
            // Continuous.
            var scanTypeParameter = new EnumParameter<RotationScanType>(RotationScanType.Discrete, Enum.GetNames(typeof(RotationScanType)));
            scanTypeParameter.ValueAsString = scanType.ToString();
            ScanType = scanTypeParameter;
        }

        /// <summary>
        /// Reads the magnitude in degrees and throws NullReferenceException if Start or its
        /// magnitude is null, which Check rules out. StopValue and StepValue below work the same
        /// way.
        /// </summary>
        public decimal? StartValue => Start.Magnitude.GetValue(AngleUnit.Degree);

        public decimal? StopValue => Stop.Magnitude.GetValue(AngleUnit.Degree);

        public decimal? StepValue => Step.Magnitude.GetValue(AngleUnit.Degree);
        
        public AngleRange Step
        {
            get => _step;
            set => _step = value;
        }

        [Obsolete]
        public AngleRange SpeedUpOffset
        {
            get => _offset;
            set => _offset = value;
        }

        public AngleRange MovementStartOffset
        {
            get
            {
                // Created on demand with a zero offset and the current Start and Stop magnitudes,
                // so Start and Stop must be set before the first read.
                if (_movementStartOffset == null)
                    _movementStartOffset = new AngleRange("Movement Start Offset", new AngleMagnitude(0), Start.Magnitude, Stop.Magnitude);
                return _movementStartOffset;
            }
            set => _movementStartOffset = value;
        }

        public AngleRange MovementEndOffset
        {
            get
            {
                if (_movementEndOffset == null)
                    _movementEndOffset = new AngleRange("Movement End Offset", new AngleMagnitude(0), Start.Magnitude, Stop.Magnitude);
                return _movementEndOffset;
            }
            set => _movementEndOffset = value;
        }

        public AngleRange SetupCorrection
        {
            get => _setupCorrection;
            set => _setupCorrection = value;
        }

        public string LastMovementOffsetCalibrationTag
        {
            get => _lastMovementOffsetCalibrationTag;
            set => _lastMovementOffsetCalibrationTag = value;
        }


        public AngleRange SetupCorrectionHPlane
        {
            get
            {
                // Created on first read from the string value of SetupCorrection, which must not
                // be null at that moment. Once created, later edits to SetupCorrection are not
                // copied here.
                if (_setupCorrectionHPlane == null)
                {
                    _setupCorrectionHPlane = new AngleRange("Setup Corr. H-Plane", _setupCorrection.ValueAsString);
                    _setupCorrectionHPlane.PredefinedValues = new[] {"0°", "90°"};
                }
                return _setupCorrectionHPlane;
            }
            set => _setupCorrectionHPlane = value;
        }
        
        public AngleRange SetupCorrectionEPlane
        {
            get
            {
                // Uses the same on-demand copy from SetupCorrection as the H-plane correction.
                if (_setupCorrectionEPlane == null)
                {
                    _setupCorrectionEPlane = new AngleRange("Setup Corr. E-Plane", _setupCorrection.ValueAsString);
                    _setupCorrectionEPlane.PredefinedValues = new[] {"0°", "90°"};
                }
                return _setupCorrectionEPlane;
            }
            set => _setupCorrectionEPlane = value;
        }

        public AngleRange Interpolation
        {
            get => _interpolation;
            set => _interpolation = value;
        }
        
        public EnumParameter<RotationScanType> ScanType
        {
            get => _scanType;
            set => _scanType = value;
        }

        public void Check()
        {
            if (Start == null || Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");
            
            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            if (_step == null || _step.Magnitude == null)
                throw new InvalidParameterException("Step must be set");

            // Start must be strictly below Stop in degrees: 0° to 360° passes, while 90° to 90°
            // throws.
            var start = Start.Magnitude.GetValue(AngleUnit.Degree);
            var stop = Stop.Magnitude.GetValue(AngleUnit.Degree);

            if (start >= stop)
            {
                throw new InvalidParameterException("Start must be less than Stop");
            }
        }
    }
}
