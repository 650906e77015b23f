/*
 * Holds GTEM cell data serialized by data contract, which is a normalized field strength factor
 * and a maximum power loss-factor bundle, both exposed as replaceable properties.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Procedures;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Settings
{
    [Serializable]
    [DataContract]
    public class GTEMCellConfig
    {
        private NormalizedFieldstrengthFactorGeneric _normalCorr;
        private FactorDataBundle _maximumPower;


        public GTEMCellConfig()
        {
            // These defaults are set only here, and DataContractSerializer does not run
            // constructors, so deserialized instances carry just the serialized values.
            MaximumPower = Procedures.Common.CreateLossFactorData("Maximum Power", FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null);
            NormalizedFieldstrength = new NormalizedFieldstrengthFactorGeneric();
        }

        [DataMember]
        public NormalizedFieldstrengthFactorGeneric NormalizedFieldstrength { get { return _normalCorr; } set { _normalCorr = value; } }

        [DataMember]
        public FactorDataBundle MaximumPower { get { return _maximumPower; } set { _maximumPower = value; } }
    }
}
