namespace Elvadex.MeasurementModules
{
    /// <summary>
    /// Kinds of calibration projects of the lab database (LE-dB).
    /// </summary>
    public static class MeasurementProjectTypes
    {
        /// <summary>
        /// The calibration kind ("Art (LE-dB)" of the measurement info, the Art of an order); the
        /// names are stored, so they stay as they are.
        /// </summary>
        public enum KalibrierungsArt
        {
            Antenna,
            NormalField,
            AntennenTrack,
            CalibrationKits,
            ANSynthesizers,
            TDTotal,
            ACTotal,
            D2_FHRG,
            GTEM,
            E_Feld,
            KG,
            Combinierter_Generator_Empfaenger_20dB_
        }
    }
}
