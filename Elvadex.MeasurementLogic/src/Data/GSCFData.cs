/*
 * Looks up the GSCF series for a measurement position. The position ID is first reduced by
 * NSASACPositionUtils.GetPolLevelPos and the factor data is picked from the list. It returns null
 * when the list yields no factor data and throws ArgumentException when no series matches the
 * position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class GSCFData : DAF_OATS
    {
        public static FrequencyLogMagnitudeSeries GetFactorDataForPosition(string posId, List<FactorData> list)
        {
            posId = NSASACPositionUtils.GetPolLevelPos(posId);

            FactorData gscfData = Utils.GetFactorData(list);
            if (gscfData == null)
                return null;

            gscfData.GetSeries(posId);
            FrequencyLogMagnitudeSeries factorSerie = gscfData.GetSeries(posId);

            if (factorSerie == null)
                throw new ArgumentException("No GSCF data for position " + posId);

            return factorSerie;
        }
    }
}
