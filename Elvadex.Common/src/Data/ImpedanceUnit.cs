/*
 * Impedance units valued in ohms, so MegaOhm stands for 1000000 Ω.
 */
namespace Elvadex.Common.Data
{
    public enum ImpedanceUnit
    {
        [Text("Ω")]
        Ohm = 1,
        [Text("MΩ")]
        [Text1("MOhm")]
        MegaOhm = 1000000
    }
}
