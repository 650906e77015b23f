/*
 * Shared base for calculators that turn a reference (direct) trace and a site trace into NSA
 * result series. The constructor stores both traces, the measurement distance in meters and a
 * two-character prefix of the reference id. GetTheory, GetDSA and GetIdealMeasurementData each
 * build a new series point by point from theoretical NSA at that distance. Subclasses supply
 * GetNSA and the per-point factor.
 */
using System;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;

namespace ResultCalculators
{
    /// <summary>
    /// Traces are kept as object fields and cast back when used.
    /// </summary>
    abstract class ResultCalculatorBase : IResultCalculator
    {
        /// <summary>
        /// Selects the sign of the deviation in GetDSA; subclasses set it when their NSA data is in
        /// volts.
        /// </summary>
        protected bool IsNSADataInVolts = false;
        protected double distanceInMeters;
        protected object referenceSeries;
        protected object series;
        protected object referenceIdPrefix;

        protected XYDataSeries DirectLevelSeries => (XYDataSeries)referenceSeries;
        protected XYDataSeries SiteLevelSeries => (XYDataSeries)series;

        public abstract XYDataSeries GetNSA();
        protected abstract double ComputeFactor(int idx);

        protected ResultCalculatorBase(MeasurementSettings measurementSettings, string referenceId, XYDataSeries referenceSeries, XYDataSeries series)
        {
            //Convert measurement distance to meters.
            distanceInMeters = Convert.ToDouble(((Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings)measurementSettings).Distance.Magnitude.GetValue(DistanceUnit.m));

            //Store traces for result calculation.
            this.referenceSeries = referenceSeries;
            this.series = series;

            // Throws if referenceId has fewer than two characters.
            referenceIdPrefix = referenceId.Substring(0, 2);
        }

        public virtual XYDataSeries GetIdealMeasurementData()
        {
            XYDataSeries o;
            XYDataSeries reference;
            int i;
            double nsaTheo;
            double factor;

            reference = (XYDataSeries)this.referenceSeries;
            // Cloning and then clearing starts from a copy of the reference series with its points
            // removed, before the name, unit and label are overwritten.
            o = (XYDataSeries)reference.Clone();

            o.Clear();
            o.Name = "Ideal Measurement";
            o.YUnit = LogUnit.dBuV.ToText();
            o.YLabel = "Measurement";

            for (i = 0; i < reference.Count; i++)
            {
                nsaTheo = ResultsCalculationNSA_FAR.ComputeNSATheo(Convert.ToDouble(reference.GetX(i)), distanceInMeters);
                factor = ComputeFactor(i);
                // Each point is factor minus theoretical NSA, e.g. factor 12 and theory 10 give 2
                // at that frequency.
                o.Add(reference.GetX(i), Convert.ToDecimal(factor - nsaTheo));
            }

            return o;
        }

        public XYDataSeries GetTheory()
        {
            XYDataSeries o;
            XYDataSeries measured;
            int i;
            double nsaTheo;

            measured = (XYDataSeries)this.series;

            //Create new dataSeries based on plot series.
            o = (XYDataSeries)measured.Clone();

            //Clear it.
            o.Clear();

            o.YUnit = LogUnit.dB.ToText();
            o.YLabel = "Theory";

            for (i = 0; i < measured.Count; i++)
            {
                // Theory is evaluated at the site trace's frequencies and stored in dB.
                nsaTheo = ResultsCalculationNSA_FAR.ComputeNSATheo(Convert.ToDouble(measured.GetX(i)), distanceInMeters);
                o.Add(measured.GetX(i), Convert.ToDecimal(nsaTheo));
            }

            return o;
        }

        public virtual XYDataSeries GetDSA(XYDataSeries nsaSeriesdB)
        {
            double nsaTheo;
            double nsaNSA;
            double deviation;

            XYDataSeries o = (XYDataSeries)nsaSeriesdB.Clone();

            o.Clear();
            o.YUnit = LogUnit.dB.ToText();
            o.YLabel = "Deviation";

            int i = 0;
            while (nsaSeriesdB.Count > i)
            {
                nsaTheo = ResultsCalculationNSA_FAR.ComputeNSATheo(Convert.ToDouble(nsaSeriesdB.GetX(i)), distanceInMeters);

                nsaNSA = Convert.ToDouble(nsaSeriesdB.GetY(i));

                // Example: NSA 40 and theory 38 give 2 when IsNSADataInVolts is set, and -2
                // otherwise.
                deviation = IsNSADataInVolts ? (nsaNSA - nsaTheo) : (nsaTheo - nsaNSA);

                o.Add(nsaSeriesdB.GetX(i), Convert.ToDecimal(deviation));

                i++;
            }

            return o;
        }
    }
}
