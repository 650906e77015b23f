/*
 * Builds a fixed lookup from calibration kind names to the measurement names offered for that
 * kind. The static constructor fills it once, before the class is first used, and callers read it
 * through ArtSupportedMeasurements.
 */
namespace Elvadex.ProjectManagement
{

    public static class Definitions
    {
        /// <summary>
        /// Keys are the enum member names from ToString, not the enum values, so lookups must pass
        /// the same string form. The private setter fixes only the property reference; the
        /// dictionary and its lists are ordinary mutable collections.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> ArtSupportedMeasurements { get; private set; }

        /// <summary>
        /// Add throws ArgumentException on a repeated key, so each kind may be registered only
        /// once. A failure here makes every later use of the class throw
        /// TypeInitializationException.
        /// </summary>
        static Definitions()
        {
            ArtSupportedMeasurements = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            // A measurement name may appear under several kinds; VSWR Measurement, for example, is
            // listed for Antenna, AntennenTrack, CalibrationKits and ACTotal.
            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.Antenna.ToString(), new System.Collections.Generic.List<string>{
                "Antenna Factor Monopole", "Antenna Factor Loop (Helmholtz)", "Antenna Factor Loop (TEM)", "Antenna Factor SAM", "Antenna Factor SSM",
                "VSWR Measurement","Antenna Performance","Antenna Pattern","Antenna Pattern Experimental","Experimental Measurement"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.NormalField.ToString(), new System.Collections.Generic.List<string>{
                "Probe Calibration Factor", "Probe Linearity", "Probe Isotropy"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.AntennenTrack.ToString(), new System.Collections.Generic.List<string>{
                "Cable Loss Measurement", "VSWR Measurement"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.CalibrationKits.ToString(), new System.Collections.Generic.List<string>{
                "Cable Loss Measurement", "VSWR Measurement"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.ANSynthesizers.ToString(), new System.Collections.Generic.List<string>{
                "Experimental Measurement"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.TDTotal.ToString(), new System.Collections.Generic.List<string>{
                "Experimental Measurement", "Cable Loss Measurement"
            });

            ArtSupportedMeasurements.Add(MeasurementModules.MeasurementProjectTypes.KalibrierungsArt.ACTotal.ToString(), new System.Collections.Generic.List<string>{
                "Cable Loss Measurement", "VSWR Measurement", "Experimental Measurement", "Antenna Pattern"
            });
        }
    }
}
