/*
 * Describes a field probe as a serializable abstract base: identity strings, sensor, axis and
 * probe type, unit, frequency and field strength ranges, plus a parameter set built in the
 * constructor. Every property has a protected setter, so values come from derived classes or from
 * FromString. Sorting and the text form both rest on Model alone. CheckFieldAxisConformity decides
 * which axis requests an axis type can serve, and the obsolete reading selector calls it before
 * indexing into the measured values. Two CalculateProbeFieldOutput overloads turn a reading into
 * per-axis and total magnitudes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers
{
    [Serializable, DataContract]
    public abstract class FieldProbeSpecification : IValue, IComparable<FieldProbeSpecification>
    {
        public enum SENZORTYPE
        {
            Auto = 0,      // auto senzor selection
            Manual,
            Internal,
            External
        };

        public enum AXISTYPE
        {
            ThreeAxis,
            SingleAxis,
            Combined,
        }

        public enum FIELDPROBETYPE
        {
            CompositeField,
            ThreeAxis,
            E,
            H,
            AC,
            AC_DC
        };

        [DataMember]
        readonly DeviceParameters _deviceParameters;

        public DeviceParameters DeviceParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _deviceParameters; }
        }

        [DataMember]
        public string Manufacturer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public string Model { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }


        [DataMember]
        public string Version { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }


        [DataMember]
        public SENZORTYPE SenzorType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public AXISTYPE AxisType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public FIELDPROBETYPE FieldProbeType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public FieldStrengthMagnitude.FType FieldType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public FieldStrengthUnit MeasurementUnit { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public FrequencyRange FrequencyRange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [DataMember]
        public FieldStrengthRange FieldStrengthRange { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected FieldProbeSpecification()
        {
            // The type passed is always the abstract base, never the runtime subclass, so every
            // derived probe builds its parameters from the same type.
            _deviceParameters = new DeviceParameters(typeof(FieldProbeSpecification));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(FieldProbeSpecification other)
        {
            // A null other sorts before any instance.
            if (other == null)
                return 1;

            // Ordering compares the ToString text, which is only Model, so two probes with the
            // same model but different versions compare as 0.
            return this.ToString().CompareTo(other.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FromString(string txt)
        {
            if (txt == null)
                return false;
            // Splitting on single spaces keeps empty entries, so "M1  2.0 Maker" yields four
            // tokens and Version becomes empty; tokens past the third are ignored.
            string[] info = txt.Split(new char[] { ' ' });

            // With fewer than three tokens, false is returned and no property is changed. "M1 2.0
            // Maker" sets Model M1, Version 2.0 and Manufacturer Maker.
            if (info.Length < 3)
                return false;

            Model = info[0];
            Version = info[1];
            Manufacturer = info[2];

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return Model;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckFieldAxisConformity(FieldAxis axisToMeasure)
        {
            // A single-axis probe cannot report the combined XYZ value, and a combined probe
            // cannot report single X, Y or Z values. Every other pairing, including ThreeAxis with
            // any axis, returns true.
            if (axisToMeasure == FieldAxis.XYZ && (AxisType == AXISTYPE.SingleAxis))
                return false;

            if ((axisToMeasure == FieldAxis.X || axisToMeasure == FieldAxis.Y || axisToMeasure == FieldAxis.Z) && AxisType == AXISTYPE.Combined)
                return false;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FieldProbeOutput CalculateProbeFieldOutput(double totalVal, FieldStrengthUnit unit, FieldStrengthMagnitude.FType fieldProbeType, string range = null)
        {
            // The total is spread evenly so that the three components still combine back to it:
            // each one is |total|/√3, since √(3·(t²/3)) = |t|. For totalVal 3 each axis gets about
            // 1.732; a negative total gives positive components while total keeps its sign.
            double val = Math.Sqrt(Math.Pow(totalVal, 2) / 3.0);
            FieldStrengthMagnitude total = new FieldStrengthMagnitude(Convert.ToDecimal(totalVal), unit) { FieldStrengthFType = fieldProbeType };

            // Each axis starts from total.GetCopy(), and only its Value is then overwritten, so
            // the unit and type settings on total are what the axes start from.
            FieldStrengthMagnitude x = (FieldStrengthMagnitude)total.GetCopy(),
                                  y = (FieldStrengthMagnitude)total.GetCopy(),
                                  z = (FieldStrengthMagnitude)total.GetCopy();

            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)x).Value = Convert.ToDecimal(val);
            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)y).Value = Convert.ToDecimal(val);
            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)z).Value = Convert.ToDecimal(val);

            // range is passed through unchanged and may be null.
            return new FieldProbeOutput(x, y, z, total, range);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FieldProbeOutput CalculateProbeFieldOutput(double x, double y, double z, FieldStrengthUnit unit, FieldStrengthMagnitude.FType fieldProbeType, string range = null)
        {
            // total is the Euclidean norm of the three components: x=3, y=4, z=0 gives 5.
            // Convert.ToDecimal throws OverflowException for NaN, infinities or values outside the
            // decimal range.
            FieldStrengthMagnitude total = new FieldStrengthMagnitude(Convert.ToDecimal(Math.Sqrt(x * x + y * y + z * z)), unit) { FieldStrengthFType = fieldProbeType };
            FieldStrengthMagnitude X = (FieldStrengthMagnitude)total.GetCopy(),
                                   Y = (FieldStrengthMagnitude)total.GetCopy(),
                                   Z = (FieldStrengthMagnitude)total.GetCopy();

            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)X).Value = Convert.ToDecimal(x);
            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)Y).Value = Convert.ToDecimal(y);
            ((AbstractMagnitude<decimal?, FieldStrengthUnit>)Z).Value = Convert.ToDecimal(z);

            return new FieldProbeOutput(X, Y, Z, total, range);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public double CalculateFieldStrength_old(FieldAxis axisToMeasure, params double[] measured)
        {
            // Unsupported pairings fail before any index is read, so the switch below never meets
            // them.
            if (!CheckFieldAxisConformity(axisToMeasure))
                throw new System.IO.IOException(axisToMeasure.ToString() + " axis measurement is not supported by this probe. Probe axis type is '" + AxisType.ToString() + "'.");

            switch (AxisType)
            {
                // For a three-axis probe, measured must hold X, Y and Z at indices 0 to 2; a
                // shorter array throws IndexOutOfRangeException.
                case AXISTYPE.ThreeAxis:
                    switch (axisToMeasure)
                    {
                        case FieldAxis.X:
                            return measured[0];
                        case FieldAxis.Y:
                            return measured[1];
                        case FieldAxis.Z:
                            return measured[2];
                    }

                    if (axisToMeasure == FieldAxis.XYZ)
                        return Math.Sqrt(measured[0] * measured[0] + measured[1] * measured[1] + measured[2] * measured[2]);

                    // Reached only for a FieldAxis value that is neither a single axis nor XYZ.
                    return double.NaN;

                // A single-axis probe has one reading at measured[0], returned for whichever of X,
                // Y or Z is asked.
                case AXISTYPE.SingleAxis:
                    if (axisToMeasure == FieldAxis.X || axisToMeasure == FieldAxis.Y || axisToMeasure == FieldAxis.Z)
                        return measured[0];

                    return double.NaN;
                // A combined probe also reads only measured[0], and only for XYZ.
                case AXISTYPE.Combined:
                    if (axisToMeasure == FieldAxis.XYZ)
                        return measured[0];

                    return double.NaN;
            }

            // Reached only when AxisType is outside the three named values.
            return double.NaN;
        }


    }
}
