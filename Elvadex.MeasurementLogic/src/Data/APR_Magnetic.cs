/*
 * Theoretical_NSIL data whose magnitudes are reported in dBOhm.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class APR_Magnetic : Theoretical_NSIL
    {
        protected override LogUnit Unit => LogUnit.dBOhm;
    }
}
