/*
 * Defines six antenna type names as string constants; each maps a short identifier to a display
 * text, e.g. Bilog gives "Hybrid Antenna".
 */
namespace Elvadex.MeasurementLogic.Data
{
    public class AntennaTypeNames
    {
        public const string Biconical = "Biconical Antenna";
        public const string LPDA = "Log.-Periodical Antenna";
        public const string Bilog = "Hybrid Antenna";
        public const string Horn = "Horn Antenna";
        public const string Dipole = "Dipole Antenna";
        public const string Circular = "Circular Antenna";
    }
}
