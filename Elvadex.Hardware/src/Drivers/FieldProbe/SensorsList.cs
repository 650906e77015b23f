/*
 * Holds a list of field probe specifications and gives it back as-is, as display names, or by
 * case-insensitive name lookup. Names come from each entry's ToString, so listed names and lookup
 * keys agree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe
{
    [Serializable]
    [DataContract]
    public class SensorsList
    {
        [DataMember]
        private readonly List<FieldProbeSpecification> _available;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetNames(List<FieldProbeSpecification> senzors)
        {
            // One name per entry, in list order.
            string[] strArray = new string[senzors.Count];
            for (int index = 0; index < senzors.Count; ++index)
                strArray[index] = senzors[index].ToString();
            return strArray;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SensorsList(List<FieldProbeSpecification> available)
        {
            // Keeps the caller's list reference, not a copy, so later changes to that list show
            // here.
            this._available = available;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FieldProbeSpecification> GetList()
        {
            return this._available;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetNames()
        {
            return SensorsList.GetNames(this._available);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FieldProbeSpecification Get(string name)
        {
            for (int index = 0; index < this._available.Count; ++index)
            {
                // Upper-invariant forms are compared, so "probe" matches "PROBE". Null entries are
                // skipped, and a null name matches nothing.
                if (this._available[index] != null && name != null && name.ToUpperInvariant() == this._available[index].ToString().ToUpperInvariant())
                    return this._available[index];
            }
            // Reached when nothing matches. With duplicate names, the first match was returned
            // above.
            return (FieldProbeSpecification) null;
        }
    }
}
