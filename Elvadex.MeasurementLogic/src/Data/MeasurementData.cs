/*
 * Holds one measurement as an ordered list of positions, together with a current-position cursor,
 * an overall result and a free-form custom object, and gathers trace series across positions. The
 * collecting methods walk the positions in list order and ask each active position for its active
 * trace. From that trace they take one kind of series, and some of them can skip reference
 * positions. The cursor is a plain index that nothing here adjusts when the list changes, and
 * CurrentPosition turns an out-of-range value into null. Lookups by name or id return the first
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class MeasurementData<T> where T : INamed
    {
        /// <summary>
        /// Only this field and the ResultData and CustomData properties carry DataMember, so the
        /// current index is not part of the data contract.
        /// </summary>
        [DataMember]
        private List<MeasurementPositionData<T>> _positionsData;
        private int _currentPositionIndex;
        private T _resultsData;
        private object _customData;

        public MeasurementData()
        {
            _positionsData = new List<MeasurementPositionData<T>>();
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove positions change this measurement
        /// directly and can leave CurrentPositionIndex pointing at a different or missing position.
        /// </summary>
        public List<MeasurementPositionData<T>> PositionsData => _positionsData;

        public int CurrentPositionIndex
        {
            get => _currentPositionIndex;
            set => _currentPositionIndex = value;
        }

        public MeasurementPositionData<T> CurrentPosition
        {
            get
            {
                // Both bounds are checked; a negative index, such as the -1 that the
                // setter stores for an unknown position, yields null.
                if (CurrentPositionIndex < 0 || CurrentPositionIndex >= _positionsData.Count)
                {
                    return null;
                }

                return _positionsData[CurrentPositionIndex];
            }
            set => CurrentPositionIndex = _positionsData.IndexOf(value);
        }

        public MeasurementPositionData<T> ReferencePosition
        {
            get
            {
                // The first position flagged as reference wins, and the result is null when none
                // is flagged.
                return _positionsData.FirstOrDefault(p => p.IsReference);
            }
        }

        [DataMember]
        public T ResultData { get => _resultsData; set => _resultsData = value; }

        [DataMember]
        public object CustomData { get => _customData; set => _customData = value; }

        /// <summary>
        /// Positions are kept and only their trace lists are emptied. A position left with no
        /// traces then reports an active index of -1, so it follows whatever trace is added next.
        /// </summary>
        public void RemoveTraceDataFromPositions()
        {
            foreach (var position in PositionsData)
            {
                position.TraceData.Clear();
            }
        }

        /// <summary>
        /// Reference positions are always included here. Inactive positions, and those with no
        /// active trace or no DataSeries, are skipped, so the result can be shorter than the
        /// position list.
        /// </summary>
        public List<T> GetPositionsActiveTracesData()
        {
            var traces = new List<T>();

            foreach (var position in PositionsData)
            {
                // The property pattern also rejects a null ActiveTrace, so no separate null check
                // is needed.
                if (position.Active && position.ActiveTrace is { DataSeries: not null })
                {
                    traces.Add(position.ActiveTrace.DataSeries);
                }
            }

            return traces;
        }

        /// <summary>
        /// Includes the reference position; the overload below can drop it.
        /// </summary>
        public List<T> GetPositionsActiveTracesResultsData()
        {
            return GetPositionsActiveTracesResultsData(true);
        }

        public List<T> GetPositionsActiveTracesResultsData(bool includeReference)
        {
            var traces = new List<T>();

            foreach (var position in PositionsData)
            {
                // With includeReference false, every position flagged as reference is dropped, not
                // only the one ReferencePosition returns.
                if (position.IsReference && !includeReference)
                {
                    continue;
                }

                if (position.Active && position.ActiveTrace is { ResultData: not null })
                {
                    traces.Add(position.ActiveTrace.ResultData);
                }
            }

            return traces;
        }

        public List<T> GetPositionsActiveTracesResultsData1()
        {
            return GetPositionsActiveTracesResultsData1(true);
        }

        /// <summary>
        /// Same walk as GetPositionsActiveTracesResultsData, but takes each active trace's
        /// ResultsData1.
        /// </summary>
        public List<T> GetPositionsActiveTracesResultsData1(bool includeReference)
        {
            var traces = new List<T>();

            foreach (var position in PositionsData)
            {
                if (position.IsReference && !includeReference)
                {
                    continue;
                }

                if (position.Active && position.ActiveTrace is { ResultsData1: not null })
                {
                    traces.Add(position.ActiveTrace.ResultsData1);
                }
            }

            return traces;
        }

        /// <summary>
        /// Same walk for ResultData2, which has no overload that defaults includeReference.
        /// </summary>
        public List<T> GetPositionsActiveTracesResultsData2(bool includeReference)
        {
            var traces = new List<T>();

            foreach (var position in PositionsData)
            {
                if (position.IsReference && !includeReference)
                {
                    continue;
                }

                if (position.Active && position.ActiveTrace is { ResultData2: not null })
                {
                    traces.Add(position.ActiveTrace.ResultData2);
                }
            }

            return traces;
        }

        /// <summary>
        /// Unlike the trace collectors, this ignores Active and excludes reference positions by
        /// default. It casts each non-null AuxiliaryData to TV, and a stored object that is not a
        /// TV throws InvalidCastException.
        /// </summary>
        public List<TV> GetPositionsAuxiliaryData<TV>(bool includeReference = false)
        {
            var auxiliaryDatas = new List<TV>();

            foreach (var position in PositionsData)
            {
                if (position.AuxiliaryData != null)
                {
                    if (position.IsReference)
                    {
                        if (!includeReference)
                        {
                            continue;
                        }
                    }
                    
                    auxiliaryDatas.Add((TV)position.AuxiliaryData);
                }
            }

            return auxiliaryDatas;
        }

        /// <summary>
        /// True when no position holds a trace, which includes a measurement with no positions at
        /// all. TraceCount treats a null trace list as zero.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var position in _positionsData)
            {
                if (position.TraceCount != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses ordinal string equality and returns the first match, so a duplicate name hides
        /// later positions; null when nothing matches.
        /// </summary>
        public MeasurementPositionData<T> GetPositionByName(string name)
        {
            foreach (var positionData in _positionsData)
            {
                if (positionData.Name == name)
                {
                    return positionData;
                }
            }

            return null;
        }

        /// <summary>
        /// First match by ordinal equality, or null, as for names.
        /// </summary>
        public MeasurementPositionData<T> GetPositionById(string id)
        {
            foreach (var positionData in _positionsData)
            {
                if (positionData.Id == id)
                {
                    return positionData;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every position whose Id begins with the given text, using culture-sensitive
        /// StartsWith. A position built without an id has a null Id and makes this call throw.
        /// </summary>
        public List<MeasurementPositionData<T>> GetPositionStartingById(string id)
        {
            var positions = new List<MeasurementPositionData<T>>();

            foreach (var positionData in _positionsData)
            {
                if (positionData.Id.StartsWith(id))
                {
                    positions.Add(positionData);
                }
            }

            return positions;
        }
    }
}
