/*
 * Holds the record for one numbered measurement position: a main data series of type T, an
 * optional list of intermediate series, three result values, a limit flag, a comment, an active
 * flag, picture bytes and arbitrary custom data. It is a mutable container with no logic beyond
 * the constructor and RemoveResultsData. Data-contract serialization reads the number, limit flag
 * and timestamp straight from their fields and every other value through its public property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class MeasurementPositionTraceData<T> where T : INamed
    {
        private T _dataSeries;
        [DataMember]
        private bool _isInLimit;
        [DataMember]
        private int _number;
        private T _resultsData;
        private T _resultsData1;
        private T _resultsData2;
        [DataMember]
        private DateTime _timestamp;
        private object _customData;

        /// <summary>
        /// Stamps the local clock time at creation; IsActive starts false, and every series and
        /// result starts as default(T) until the caller assigns it.
        /// </summary>
        public MeasurementPositionTraceData(int number, string comment)
        {
            _number = number;
            _comment = comment;
            _timestamp = DateTime.Now;
        }

        public int Number
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _number;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _number = value;
        }

        /// <summary>
        /// There is no setter: the constructor stamps the creation time, and deserialization
        /// restores the stored one.
        /// </summary>
        public DateTime Timestamp
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _timestamp;
        }

        /// <summary>
        /// Only stored here; nothing in this type derives it from the results, so the caller keeps
        /// it in step with them.
        /// </summary>
        public bool IsInLimit
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _isInLimit;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _isInLimit = value;
        }

        [DataMember]
        public T DataSeries
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _dataSeries;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _dataSeries = value;
        }

        /// <summary>
        /// Null until assigned; nothing here creates the list, so callers must set it before adding
        /// entries.
        /// </summary>
        private List<T> _intermediateDataSeries;
        [DataMember]
        public List<T> IntermediateDataSeries
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _intermediateDataSeries;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _intermediateDataSeries = value;
        }

        [DataMember]
        public T ResultData
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _resultsData;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _resultsData = value;
        }

        /// <summary>
        /// The element name is pinned to the property name, so renaming the property keeps stored
        /// data readable.
        /// </summary>
        [DataMember(Name = "ResultsData1")]
        public T ResultsData1
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _resultsData1;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _resultsData1 = value;
        }

        [DataMember]
        public T ResultData2
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _resultsData2;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _resultsData2 = value;
        }

        /// <summary>
        /// With data-contract serialization, the runtime type stored here must be known to the
        /// serializer, for example as a known type, or writing fails.
        /// </summary>
        [DataMember]
        public object CustomData
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _customData;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _customData = value;
        }

        private string _comment;
        [DataMember]
        public string Comment
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _comment;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _comment = value;
        }

        private bool _isActive;
        [DataMember]
        public bool IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _isActive;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _isActive = value;
        }

        private byte[] _pictureBytes;
        [DataMember]
        public byte[] PictureBytes
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _pictureBytes;
            [MethodImpl(MethodImplOptions.NoInlining)] set => _pictureBytes = value;
        }

        /// <summary>
        /// Resets ResultsData1 and ResultData to default(T), which is null when T is a reference
        /// type; ResultData2, the series and all other values keep their contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveResultsData()
        {
            ResultsData1 = default(T);
            ResultData = default(T);
        }
    }
}
