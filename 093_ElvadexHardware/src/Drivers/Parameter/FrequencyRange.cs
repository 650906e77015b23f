using System;
using Elvadex.Common.Data;
using System.Xml.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [DataContract]
    public class FrequencyRange : FrequencyParameter
    {
        /// <summary>
        /// Shows "Min - Max", e.g. "1 GHz - 6 GHz"; null when either bound is unset.
        /// </summary>
        public override string RangeString { get { if (Min != null && Max != null) return Min.ValueAsString + " - " + Max.ValueAsString; return null; } set { base.RangeString = value; } }
    }
}
