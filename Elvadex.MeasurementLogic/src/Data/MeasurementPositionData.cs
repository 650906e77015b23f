/*
 * Represents one measured position: id, name, reference and active flags, colour, picture and an
 * optional auxiliary object, plus a numbered list of traces. Traces are numbered from 1 in list
 * order; AddTrace assigns the next number and DeleteTrace renumbers what remains. The active trace
 * is tracked in two ways at once. One is the stored activeTraceIndex, where -1 means follow the
 * last trace. The other is each trace's IsActive flag, which only an in-range set of
 * ActiveTraceIndex moves, and DeleteTrace uses these flags to bring the index back in line.
 * Renaming the position renames the series of every trace.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public partial class MeasurementPositionData<T> where T : INamed
    {
        [DataMember]
        private string _id;
        [DataMember]
        private string _name;
        [DataMember]
        private List<MeasurementPositionTraceData<T>> _traceData;
        /// <summary>
        /// Any value other than -1 is returned as stored, even after it has fallen outside the
        /// list.
        /// </summary>
        [DataMember]
        private int activeTraceIndex;
        private Color traceColor;
        private object auxiliaryData;
        private List<FrequencyLogMagnitudeSeries> sweeps;
        private bool isReference;
        private bool active;
        private byte[] pictureBytes;

        /// <summary>
        /// Chains to the three-argument constructor with no id.
        /// </summary>
        public MeasurementPositionData(string name, bool isReference) : this(name, isReference, null)
        {
            
        }

        /// <summary>
        /// A new position is active, has no traces and follows its last trace.
        /// </summary>
        public MeasurementPositionData(string name, bool isReference, string id)
        {
            _name = name;
            this.isReference = isReference;
            _id = id;
            _traceData = new List<MeasurementPositionTraceData<T>>();
            activeTraceIndex = -1;
            active = true;
        }

        [DataMember]
        public Color TracesColor { get => traceColor; set => traceColor = value; }
        [DataMember]
        public object AuxiliaryData { get => auxiliaryData; set => auxiliaryData = value; }
        public List<FrequencyLogMagnitudeSeries> Sweeps { get => sweeps; private set => sweeps = value; }

        public string Name 
        { 
            get => _name;

            set
            {
                _name = value;

                if (TraceData != null)
                {
                    foreach (var traceData in TraceData)
                    {
                        if (traceData.DataSeries != null)
                        {
                            // Each name is rebuilt from the new position name, a newline and the
                            // trace's Number, the same form AddTrace uses. ResultData2 is not
                            // renamed here.
                            traceData.DataSeries.Name = Format.FormatTraceName(value + "\n", traceData.Number);
                        }

                        if (traceData.ResultData != null)
                        {
                            traceData.ResultData.Name = Format.FormatTraceName(value + "\n", traceData.Number);
                        }

                        if (traceData.ResultsData1 != null)
                        {
                            traceData.ResultsData1.Name = Format.FormatTraceName(value + "\n", traceData.Number);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the position name when there is no active trace, no ResultData, or a
        /// ResultData without a name.
        /// </summary>
        public string PositionNameOrActiveTraceResultSeriesName 
        { 
            get 
            { 
                var activeTrace = ActiveTrace;

                if (activeTrace == null)
                {
                    return Name;
                }

                var results = activeTrace.ResultData;
                if (results != null && results.Name != null)
                {
                    return results.Name;
                }

                return Name;
            }
        }

        /// <summary>
        /// Same fallback, checked against ResultsData1.
        /// </summary>
        public string PositionNameOrActiveTraceResult1SeriesName
        {
            get
            {
                var activeTrace = ActiveTrace;

                if (activeTrace == null)
                {
                    return Name;
                }

                var results = activeTrace.ResultsData1;
                if (results != null && results.Name != null)
                {
                    return results.Name;
                }

                return Name;
            }
        }

        public string Id 
        { 
            get => _id; 
            set => _id = value; 
        }

        [DataMember]
        public bool IsReference { get => isReference; private set => isReference = value; }

        [DataMember]
        public bool Active { get => active; set => active = value; }

        [DataMember]
        public byte[] PictureBytes { get => pictureBytes; set => pictureBytes = value; }

        public int TraceCount
        {
            get
            {
                return _traceData?.Count ?? 0;
            }
        }

        public int ActiveTraceIndex
        {
            get 
            {
                // Reading has a side effect: an empty list resets the stored index to -1, so once
                // traces are added again the newest one is followed instead of a stale index.
                if (_traceData.Count == 0)
                {
                    activeTraceIndex = -1;
                }

                // Example: with -1 stored and three traces the result is 2, and with no traces it
                // is -1.
                if (activeTraceIndex == -1)
                {
                    return _traceData.Count - 1;
                }

                return activeTraceIndex;
            }
            set 
            { 
                // The value is stored even when it is out of range. SetActiveTrace moves the flags
                // only for an index inside the list, so setting -1 follows the last trace without
                // touching any flag.
                activeTraceIndex = value;
                SetActiveTrace(value);
            }
        }

        public MeasurementPositionTraceData<T> ActiveTrace
        {
            get
            {
                // ActiveTraceIndex can return a stale stored index, so both bounds are checked
                // before indexing.
                if (ActiveTraceIndex > -1 && ActiveTraceIndex < _traceData.Count)
                {
                    return _traceData[ActiveTraceIndex];
                }

                return null;
            }
            set
            {
                // A trace that is not in the list gives IndexOf -1, which does not clear the
                // active trace but makes the last trace active.
                ActiveTraceIndex = _traceData.IndexOf(value);
            }
        }

        public List<MeasurementPositionTraceData<T>> TraceData
        {
            get
            {
                return _traceData;
            }
        }

        /// <summary>
        /// Numbers are 1-based: with two traces present, the new one gets Number 3 and a DataSeries
        /// name built with 3. The flags and stored index are left alone, so the new trace becomes
        /// active only while the index is -1.
        /// </summary>
        public void AddTrace(MeasurementPositionTraceData<T> trace)
        {
            if (trace.DataSeries != null)
            {
                trace.DataSeries.Name = Format.FormatTraceName(Name + "\n", TraceCount + 1);
            }

            trace.Number = TraceCount + 1;
            _traceData.Add(trace);
        }

        private void SetActiveTrace(int index)
        {
            // Every flag is cleared first, so exactly one trace in the list is flagged after an
            // in-range call.
            if (index > -1 && index < _traceData.Count)
            {
                foreach (var traceData in _traceData)
                {
                    traceData.IsActive = false;
                }

                _traceData[index].IsActive = true;
            }
        }

        public void DeleteTrace(MeasurementPositionTraceData<T> trace)
        {
            TraceData.Remove(trace);
            
            // When the removed trace was flagged active, the last remaining trace takes over
            // through the setter, which also moves the flags.
            if (trace.IsActive && TraceData.Count != 0)
            {
                ActiveTraceIndex = TraceData.Count - 1;
            }

            // Renumbers from 1 and reads the stored index back from the flags, because removal
            // shifts later traces down. Example: three traces with the third active at index 2;
            // deleting the first makes the old third Number 2 and sets activeTraceIndex to 1. If
            // no trace is flagged, the stored index stays as it was.
            for (var i = 0; i < TraceData.Count; i++)
            {
                TraceData[i].Number = i + 1;

                if (TraceData[i].IsActive)
                {
                    activeTraceIndex = i;
                }
            }
        }
        /// <summary>
        /// Unlike the result getters, a trace without a DataSeries adds a null entry, so this list
        /// lines up one-to-one with TraceData.
        /// </summary>
        public List<T> GetTracesData()
        {
            var tracesData = new List<T>();

            foreach (var trace in TraceData)
            {
                tracesData.Add(trace.DataSeries);
            }

            return tracesData;
        }

        /// <summary>
        /// Covers every trace, not only the active one, and skips null results; GetResultsData1 and
        /// GetResultsData2 do the same for their series.
        /// </summary>
        public List<T> GetResultsData()
        {
            var tracesData = new List<T>();

            foreach (var trace in TraceData)
            {
                if (trace.ResultData != null)
                {
                    tracesData.Add(trace.ResultData);
                }
            }

            return tracesData;
        }

        public List<T> GetResultsData1()
        {
            var resultsData1 = new List<T>();

            foreach (var trace in TraceData)
            {
                if (trace.ResultsData1 != null)
                {
                    resultsData1.Add(trace.ResultsData1);
                }
            }

            return resultsData1;
        }

        public List<T> GetResultsData2()
        {
            var resultsData2 = new List<T>();

            foreach (var trace in TraceData)
            {
                if (trace.ResultData2 != null)
                {
                    resultsData2.Add(trace.ResultData2);
                }
            }

            return resultsData2;
        }
    }
}
