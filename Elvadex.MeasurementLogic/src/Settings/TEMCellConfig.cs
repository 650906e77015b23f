using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Settings
{
    [Serializable]
    [DataContract]
    public class TEMCellConfig
    {
        /// <summary>
        /// The type of TEM Cell to be used.
        /// </summary>
        public enum TEMCellType
        {
            /// <summary>
            /// The small TEM Cell.
            /// </summary>
            Small,
            /// <summary>
            /// The middle TEM Cell.
            /// </summary>
            Middle,
            /// <summary>
            /// The large TEM Cell.
            /// </summary>
            Large,
            /// <summary>
            /// The TEM Cell model TEMZ5233
            /// </summary>
            TEMZ5233
        }


        public TEMCellConfig(string name, double w, double t, double b, double cfpF, FrequencyRange frequencyRange)
        {
            
            Name = name;
            // Distances are taken in millimetres. The double is converted to decimal, and the
            // parameter name is the property name ("w").
            this.w = new DistanceParameter(nameof(w), new DistanceMagnitude(Convert.ToDecimal(w), DistanceUnit.mm), null, null);
            this.t = new DistanceParameter(nameof(t), new DistanceMagnitude(Convert.ToDecimal(t), DistanceUnit.mm), null, null);
            this.b = new DistanceParameter(nameof(b), new DistanceMagnitude(Convert.ToDecimal(b), DistanceUnit.mm), null, null);
            // CfpF is a plain number with no unit. The impedance formula divides it by 0.0885.
            CfpF = new DoubleParameter(nameof(CfpF), cfpF);
            FrequencyRange = frequencyRange;
        }

        /// <summary>
        /// Gets the available TEM Cell configurations.
        /// </summary>
        public static List<TEMCellConfig> Configurations
        {
            // Each get builds a new list of new instances, so a caller may change an entry without
            // affecting later callers.
            get
            {
                var list = new List<TEMCellConfig>();

                // Names come from the enum's ToString, so renaming an enum member changes the
                // stored Name of that configuration.
                TEMCellType type = TEMCellType.Small;
                list.Add(new TEMCellConfig(
                    type.ToString(),
                    21.45,
                    0.15, 
                    18.05, 
                    0.053,
                    new FrequencyRange(null, null, "0Hz", "500MHz") { IsReadonly = true }));

                type = TEMCellType.Middle;
                list.Add(new TEMCellConfig(type.ToString(), 
                    72d, 
                    0.1, 
                    60, 
                    0.053,
                    new FrequencyRange(null, null, "0Hz", "150MHz") { IsReadonly = true }));

                type = TEMCellType.Large;
                list.Add(new TEMCellConfig(type.ToString(), 
                    231.5,
                    0.5,
                    280, 
                    0.087, new FrequencyRange(null, null, "0Hz", "50MHz") { IsReadonly = true }));

                type = TEMCellType.TEMZ5233;
                list.Add(new TEMCellConfig(type.ToString(), 
                    33.5,
                    0.1, 
                    40, 
                    0.087, new FrequencyRange(null, null, "0Hz", "290MHz") { IsReadonly = true }));

                return list;
            }
        }

        [DataMember]
        public string Name { get; set; }

        public override string ToString()
            => Name;

        /// <summary>
        /// Gets the TEM Cell divider (w)
        /// </summary>
        [DataMember]
        public DistanceParameter w { get; private set; }

        /// <summary>
        /// Gets the septum thickness (t)
        /// </summary>
        [DataMember]
        public DistanceParameter t { get; private set; }

        /// <summary>
        /// Gets the TEM Cell height (b)
        /// </summary>
        [DataMember]
        public DistanceParameter b { get; private set; }

        /// <summary>
        /// Gets the capacity pF factor (CfPF)
        /// </summary>
        [DataMember]
        public DoubleParameter CfpF { get; private set; }

        /// <summary>
        /// Gets the osciloscope frequency range
        /// </summary>
        [DataMember]
        public FrequencyRange FrequencyRange { get; private set; }

        /// <summary>
        /// Gets the impedance property
        /// </summary>
        public ImpedanceParameter Impedance
            => new ImpedanceParameter(nameof(Impedance), CalculateImpedance(this), null, null);

        /// <summary>
        /// Calculates the impedance (z) with Formulas:
        /// 
        /// Z0 = 94.15 / ((w / (b * (1 - (t / b)))) + (CfpF / 0.0885))
        /// 
        /// </summary>
        public static ImpedanceMagnitude CalculateImpedance(TEMCellConfig config)
        {
            double w;
            double t, b;
            double CfpF;

            w = (double)config.w.Magnitude.GetValue(DistanceUnit.m).Value;
            b = (double)config.b.Magnitude.GetValue(DistanceUnit.m).Value;
            t = (double)config.t.Magnitude.GetValue(DistanceUnit.m).Value;

            CfpF = (double)config.CfpF.Magnitude.Value;


            // The ratio w/(b-t) is dimensionless, so converting all three distances to metres only
            // needs to be consistent. b*(1-t/b) equals b-t. Example for Small: 0.02145/0.0179 ≈
            // 1.198, plus 0.053/0.0885 ≈ 0.599, gives 94.15/1.797 ≈ 52.4 ohm. If b is zero, the
            // double result can be NaN or infinite, and Convert.ToDecimal then throws
            // OverflowException.
            return new ImpedanceMagnitude(Convert.ToDecimal(94.15d / ((w / (b * (1 - (t / b)))) + (CfpF / 0.0885d))), ImpedanceUnit.Ohm);

        }
    }
}
