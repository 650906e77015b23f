/*
 * Enumerates the kinds of factor data, each member labelled by a Text attribute. The members take
 * implicit values 0 to 18 in declaration order, so inserting or reordering members renumbers every
 * member after the change.
 */
using Elvadex.Common;

namespace Elvadex.MeasurementLogic.Data
{
    public enum FactorDataType
    {
        [Text("Antenna Factor")] AntennaFactor,
        [Text("Antenna Factor Magnetic")] AntennaFactorMagnetic,
        [Text("Dual Antenna Factor OATS")] DAF_OATS,
        [Text("Dual Antenna Factor Magnetic")] Antenna_Factor_Sum,
        [Text("Cable Loss Factor")] CableLossFactor,
        [Text("Protective Attenuator")] ProtectiveAttenuator,
        [Text("Shunt Factor")] ShuntFactor,
        [Text("DC Factor Data")] DCFactor,
        [Text("Normalized Field Strength Factor Data")] NormalizedFieldstrengthFactor,
        /// <summary>
        /// APR_OATS and APR_MAGNETIC share the label Site Reference, so the label alone does not
        /// identify the member.
        /// </summary>
        [Text("Site Reference")] APR_OATS,
        [Text("DAF Free Space")] DAF_FREESPACE,
        [Text("APR Free Space")] APR_FREESPACE,
        [Text("NSA Magnetic")] Theoretical_NSIL,
        [Text("Site Reference")] APR_MAGNETIC,
        [Text("GSCF")] GSCF,
        [Text("Limits")] Limits,
        [Text("NA")] NA,
        [Text("TRP Radiated Cable Factor")] TotalRadiatedOutputPowerRadiatedCableFactor,
        [Text("TIS Radiated Cable Factor")] TotalIsotropicSensitivityRadiatedCableFactor
    }
}
