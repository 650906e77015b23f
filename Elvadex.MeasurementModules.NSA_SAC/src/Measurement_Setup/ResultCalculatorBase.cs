/*
 * Base for NSA result calculators, which turn measured series into ideal-measurement, theory and
 * deviation series. The constructor reads the scan start and stop, the measurement distance, the
 * polarisation and the transmit height from the settings once. Every result method then passes
 * each X value of a series to ResultsCalculationNSA_SAC.ComputeNSATheo with those same fixed
 * arguments. Derived classes supply the measured series through GetNSA and a per-point measured
 * value through GetDelta.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using System;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    abstract class ResultCalculatorBase : IResultCalculator
    {
        protected object theRange;
        protected object posLabel;
        protected object theoryPositions;
        protected bool isExternal;
        protected double Ka;
        protected double V;
        protected byte polar;
        protected double stopFreq;
        protected double deltaFreq;
        protected double startFreq;

        /// <summary>
        /// The constructor only stores XYDataSeries values in theRange and theoryPositions, so
        /// these casts succeed, and a null stays null.
        /// </summary>
        protected XYDataSeries dirSeries => (XYDataSeries)theRange;
        protected XYDataSeries siteSeries => (XYDataSeries)theoryPositions;

        abstract public XYDataSeries GetNSA();

        /// <summary>
        /// Must return a value for index idx of theRange, since GetIdealMeasurementData subtracts
        /// the theory at that point's X from it.
        /// </summary>
        protected abstract double GetDelta(int idx);

        protected ResultCalculatorBase(
            MeasurementSettings profile,
            string polLevPos,
            XYDataSeries _theRange,
            XYDataSeries _theoryPositions)
        {
            // deltaFreq is fixed at 0.01 and passed unchanged to every ComputeNSATheo call.
            deltaFreq = 0.01;
            // Start and stop are read in metres from the height scan, although stored in the
            // fields named for frequency.
            startFreq = Convert.ToDouble(((RangeParameter<Elvadex.Hardware.Drivers.Parameter.DistanceRange>)((HeightScanMeasurementMeasurementSettings)profile).HeightScan).Start.Magnitude.GetValue(DistanceUnit.m));
            // The profile must be both a HeightScanMeasurementMeasurementSettings and, further
            // down, a FrequencyScanMeasurementSettings, or these casts throw InvalidCastException
            // before any field past this point is set.
            stopFreq = Convert.ToDouble(((RangeParameter<Elvadex.Hardware.Drivers.Parameter.DistanceRange>)((HeightScanMeasurementMeasurementSettings)profile).HeightScan).Stop.Magnitude.GetValue(DistanceUnit.m));
            // These are the defaults kept when polLevPos matches none of the four prefixes. For
            // example, "XX" leaves V at 0 and polar at 2. A null polLevPos throws at the first
            // StartsWith.
            V = 0.0;
            polar = (byte)2;

            // Only the first two characters select polarisation (1 for H, 2 for V) and the
            // transmit antenna height V in metres.
            if (polLevPos.StartsWith("HL"))
            {
                polar = (byte)1;
                V = Convert.ToDouble(profile.TransmitAntennaHeightSettings.HorizontalLower.Magnitude.GetValue(DistanceUnit.m));
            }
            else if (polLevPos.StartsWith("HU"))
            {
                polar = (byte)1;
                V = Convert.ToDouble(profile.TransmitAntennaHeightSettings.HorizontalUpper.Magnitude.GetValue(DistanceUnit.m));
            }
            else if (polLevPos.StartsWith("VL"))
            {
                polar = (byte)2;
                V = Convert.ToDouble(profile.TransmitAntennaHeightSettings.VerticalLower.Magnitude.GetValue(DistanceUnit.m));
            }
            else if (polLevPos.StartsWith("VU"))
            {
                polar = (byte)2;
                V = Convert.ToDouble(profile.TransmitAntennaHeightSettings.VerticalUpper.Magnitude.GetValue(DistanceUnit.m));
            }

            // Ka is the measurement distance in metres.
            Ka = Convert.ToDouble(((FrequencyScanMeasurementSettings)profile).Distance.Magnitude.GetValue(DistanceUnit.m));
            this.posLabel = NSASACPositionUtils.GetPolLevelPos(polLevPos);
            this.theRange = _theRange;
            this.theoryPositions = _theoryPositions;
        }

        public virtual XYDataSeries GetIdealMeasurementData()
        {
            // The result starts as an emptied clone of theRange and gets one point per theRange
            // point, at the same X values.
            XYDataSeries result = (XYDataSeries)((XYDataSeries)theRange).Clone();
            result.Clear();
            result.Name = "Ideal Measurement";
            result.YUnit = LogUnit.dB.ToText();
            result.YLabel = "Measurement";

            for (int i = 0; i < ((XYDataSeries)theRange).Count; ++i)
            {
                double deltaCalc = ResultsCalculationNSA_SAC.ComputeNSATheo(Convert.ToDouble(((XYDataSeries)theRange).GetX(i)), Ka, V, startFreq, stopFreq, deltaFreq, polar);
                // For example, if GetDelta(i) is 12.5 and the theory at that X is 10.0, the
                // point's Y becomes 2.5.
                double exp = GetDelta(i);

                // Convert.ToDecimal throws OverflowException if the difference is NaN, infinite or
                // outside the decimal range.
                result.Add(((XYDataSeries)theRange).GetX(i), Convert.ToDecimal(exp - deltaCalc));
            }

            return result;
        }

        /// <summary>
        /// Only YUnit and YLabel are set here, and the name stays whatever the clone of
        /// theoryPositions carries.
        /// </summary>
        public XYDataSeries GetTheory()
        {
            XYDataSeries result = (XYDataSeries)((XYDataSeries)theoryPositions).Clone();
            result.Clear();
            result.YUnit = LogUnit.dB.ToText();
            result.YLabel = "Theory";

            for (int i = 0; i < ((XYDataSeries)theoryPositions).Count; ++i)
            {
                // Only the X values of theoryPositions are read, and their Y values play no part.
                double theoPos = ResultsCalculationNSA_SAC.ComputeNSATheo(Convert.ToDouble(((XYDataSeries)theoryPositions).GetX(i)), Ka, V, startFreq, stopFreq, deltaFreq, polar);

                result.Add(((XYDataSeries)theoryPositions).GetX(i), Convert.ToDecimal(theoPos));
            }

            return result;
        }

        /// <summary>
        /// Only the X and Y values of nsa are read, and nsa itself is not changed.
        /// </summary>
        public virtual XYDataSeries GetDSA(XYDataSeries nsa)
        {
            XYDataSeries result = (XYDataSeries)((XYDataSeries)nsa).Clone();
            result.Clear();
            result.YUnit = LogUnit.dB.ToText();
            result.YLabel = "Deviation";

            for (int i = 0; i < ((XYDataSeries)nsa).Count; ++i)
            {
                double theoryValue = ResultsCalculationNSA_SAC.ComputeNSATheo(Convert.ToDouble(((XYDataSeries)nsa).GetX(i)), Ka, V, startFreq, stopFreq, deltaFreq, polar);
                double powerValue = Convert.ToDouble(((XYDataSeries)nsa).GetY(i));

                double dsaValue;

                // isExternal defaults to false and no code here sets it, so unless a derived class
                // does, the deviation is theory minus measured. For example, a theory of 10.0 and
                // a measured value of 11.0 give -1.0, and with isExternal true the same point
                // gives 1.0.
                if (isExternal == true)
                {
                    dsaValue = powerValue - theoryValue;
                }
                else
                {
                    dsaValue = theoryValue - powerValue;
                }

                result.Add(((XYDataSeries)nsa).GetX(i), Convert.ToDecimal(dsaValue));
            }

            return result;
        }
    }
}
