/*
 * Pairs a measurement name with its list of XY position traces, both exposed read-only.
 */
using System.Collections.Generic;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public class PositionTracesCopy
    {
        private readonly string m_measurementName;
        private readonly List<MeasurementPositionTraceData<XYDataSeries>> m_positionTraces;

        public PositionTracesCopy(string measurementName, 
            List<MeasurementPositionTraceData<XYDataSeries>> traces)
        {
            m_measurementName = measurementName;
            // The list reference is stored as given, so later changes the caller makes to it show
            // through Traces.
            m_positionTraces = traces;
        }

        public string MeasurementName => m_measurementName;
        public List<MeasurementPositionTraceData<XYDataSeries>> Traces => m_positionTraces;
    }
}
