using Elvadex.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class APR_OATS : DAF_OATS
    {
        protected override LogUnit Unit
        {
            get { return LogUnit.dB; }
        }

        /// <summary>
        /// Get APR appropriate to position ID, more helpful for GSCF, AAF and VAF in ANSI procedures
        /// </summary>
        /// <param name="posId">position id with polarization information, e.g. 3m_V</param>
        /// <param name="list">APR factor data list</param>
        /// <returns>APR data as FrequencyLogMagnitudeSeries, data from the returned series are absolute, no subtraction of log serie VS necessary</returns>
        public static FrequencyLogMagnitudeSeries GetFactorDataForPosition(string posId, List<FactorData> list)
        {
            // Returns null when the list yields no factor data; it throws only when data exists
            // but no matching series is found.
            FactorData fData = Utils.GetFactorData(list);
            if (fData == null)
                return null;

            // The ID is reduced to its polarisation-level form, for example 3m_V, before lookup.
            posId = NSASACPositionUtils.GetPolLevelPos(posId);

            // Prefix matching is used, so the first series whose name starts with this text is
            // returned.
            FrequencyLogMagnitudeSeries factorSerie = fData.GetSeriesStartingWith(posId + "_apr");

            // in case the correct apr data can't be found use the positional factor
            if (factorSerie == null)
                factorSerie = fData.GetSeriesStartingWith(posId);

            if (factorSerie == null)
                throw new ArgumentException("No Site Reference factor data for position " + posId);

            return factorSerie;
        }
    }
}
