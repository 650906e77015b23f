/*
 * Turns a reference trace and an active trace into result series for one position, with subclasses
 * supplying the per-point antenna factor and the measured-data series. The constructor takes the
 * configured distance in metres and both traces. GetDSA and GetIdealMeasurementData then walk the
 * reference trace point by point, calling GetAntennaFactor with each index. Each builds its output
 * from a cleared clone of an input trace, so that trace's other series properties carry over.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementLogic.Data;
using System;
using System.Linq;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    internal abstract class CalculatorBase : IResultCalculator
    {
        protected double additionalDistance;
        protected object refTraceData;
        protected object activeTraceData;
        protected object factorSeries;

        protected CalculatorBase(MeasurementSettings settings, string factorId, XYDataSeries refTrace, XYDataSeries activeTrace)
        {
            additionalDistance = Convert.ToDouble(settings.Distance.Magnitude.GetValue(DistanceUnit.m));
            refTraceData = refTrace;
            activeTraceData = activeTrace;
            factorSeries = factorId;
        }

        /// <summary>
        /// Typed views of the two stored traces; each yields null if the stored object is not an
        /// XYDataSeries.
        /// </summary>
        protected XYDataSeries DirDataSeries => refTraceData as XYDataSeries;

        protected XYDataSeries SiteDataSeries => activeTraceData as XYDataSeries;

        public XYDataSeries GetDSA()
        {
            // Cloning then clearing keeps the active trace's series properties while dropping its
            // points; only unit and label are reset.
            XYDataSeries dsaTrace = ((activeTraceData as XYDataSeries).Clone() as XYDataSeries);
            dsaTrace.Clear();
            dsaTrace.YUnit = LogUnit.dB.ToText();
            dsaTrace.YLabel = "DSA";

            int index = 0;
            double measureResult;
            // The reference trace's count sets the length, and each point must share its X value
            // with the active trace.
            while(index < (refTraceData as XYDataSeries).Count)
            {
                if ((refTraceData as XYDataSeries).GetX(index) != (activeTraceData as XYDataSeries).GetX(index))
                {
                    throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                }

                // The result is factor minus measured Y: a factor of 20 and a reading of 5 give 15
                // dB at that X.
                measureResult = GetAntennaFactor(index) - Convert.ToDouble((activeTraceData as XYDataSeries).GetY(index));

                dsaTrace.Add((activeTraceData as XYDataSeries).GetX(index), Convert.ToDecimal(measureResult));
                index += 1;
            }

            return dsaTrace;
        }

        public virtual XYDataSeries GetIdealMeasurementData()
        {
            XYDataSeries idealTrace = ((refTraceData as XYDataSeries).Clone() as XYDataSeries);
            idealTrace.Clear();
            idealTrace.Name = "Ideal Measurement";
            idealTrace.YUnit = LogUnit.dBm.ToText();
            idealTrace.YLabel = "Measurement";

            int index = 0;
            double measureResult;
            while (index < (refTraceData as XYDataSeries).Count)
            {
                measureResult = GetAntennaFactor(index);

                idealTrace.Add((refTraceData as XYDataSeries).GetX(index), Convert.ToDecimal(measureResult));
                index += 1;
            }

            return idealTrace;
        }

        public abstract XYDataSeries GetMeasuredData();

        protected abstract double GetAntennaFactor(int dataPointIndex);
    }
}
