/*
 * Describes a field strength sweep as a center level with a symmetric dB variation and a dB step.
 * It turns that into either a list of fixed-level segments or a min/max range. Both conversions
 * read the center in V/m and the variation in dB, and GetSegments also reads the step in dB, so
 * those parameters must be set first. Each returned object is locked.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class FieldStrengthCenter
    {
        [DataMember]
        private FieldStrengthParameter _center;

        [DataMember]
        private LogMagnitudeParameter _variation;

        [DataMember]
        private LogMagnitudeParameter _step;

        [DataMember]
        private bool _isLocked;

        public FieldStrengthCenter(FieldStrengthParameter center, LogMagnitudeParameter variation, LogMagnitudeParameter step)
        {
            _center = center;
            _variation = variation;
            _step = step;
        }

        public bool IsLocked 
        { 
            get { return _isLocked; }
            set { _isLocked = value; }
        } 

        public FieldStrengthParameter Center 
        { 
            get { return _center; }
            set { _center = value; }
        } 

        public LogMagnitudeParameter Variation 
        {
            get { return _variation; }
            set { _variation = value;}
        } 

        public LogMagnitudeParameter Step 
        {
            get { return _step; }
            set { _step = value; }
        } 

        /// <summary>
        /// Builds one segment per level from -variation to +variation in step increments, scaling
        /// the center by 10^(dB/20). For example, a center of 10 V/m with a variation of 6 dB and a
        /// step of 3 dB gives steps 4 and levels -6, -3, 0, 3 and 6 dB. That is about 5.01, 7.08,
        /// 10, 14.13 and 19.95 V/m.
        /// </summary>
        public FieldStrengthSegments GetSegments()
        {
            double center = Convert.ToDouble(Center.Magnitude.GetValue(FieldStrengthUnit.Vperm));
            double variation = Convert.ToDouble(Variation.Magnitude.GetValue(LogUnit.dB));
            double step = Convert.ToDouble(Step.Magnitude.GetValue(LogUnit.dB));

            FieldStrengthSegments ret = new FieldStrengthSegments();

            // Segment sequence numbers start at 1 and increase by one per level.
            uint sequence = 1;

            // A quotient just below a whole number (0.6 / 0.1) still counts as that number, so the
            // last level reaches +variation. A spread that is not a whole multiple of the step
            // stops short of +variation. A zero step makes this division non-finite.
            int steps = (int)Math.Floor(2 * variation / step + 1e-9);

            for (int i = 0; i <= steps; i++)
            {
                double ratio = (-variation + i * step);
                decimal mag = Convert.ToDecimal(Math.Pow(10, ratio / 20) * center);

                // Start and stop carry the same level, so each segment holds one constant field
                // strength; the third magnitude is zero.
                ret.Add(new FieldStrengthSegment(sequence++, new FieldStrengthMagnitude(mag, FieldStrengthUnit.Vperm),
                    new FieldStrengthMagnitude(mag, FieldStrengthUnit.Vperm), new FieldStrengthMagnitude(0, FieldStrengthUnit.Vperm)));
               
            }

            ret.IsLocked = true;

            return ret;
        }

        /// <summary>
        /// Gives center times 10^(±variation/20), which is the span GetSegments covers when the
        /// variation is a whole multiple of the step. For example, 10 V/m with a 6 dB variation
        /// gives about 5.01 to 19.95 V/m. The step plays no part here.
        /// </summary>
        public FieldStrengthRange GetRange()
        {
            var center = Convert.ToDouble(Center.Magnitude.GetValue(FieldStrengthUnit.Vperm));
            var variation = Convert.ToDouble(Variation.Magnitude.GetValue(LogUnit.dB));

            var lowRatio = Math.Pow(10, -variation / 20);
            var highRatio = Math.Pow(10, variation / 20);

            var min = Convert.ToDecimal(lowRatio * center);
            var max = Convert.ToDecimal(highRatio * center);

            // The magnitudes were computed in V/m and are tagged with V/m.
            var ret = new FieldStrengthRange(
                new FieldStrengthMagnitude(min, FieldStrengthUnit.Vperm),
                new FieldStrengthMagnitude(max, FieldStrengthUnit.Vperm));

            ret.IsLocked = true;

            return ret;
        }
    }
}
