/*
 * Field-strength, flux-density, power-density and level units. Text gives each unit's display
 * string and Text1 an ASCII alternative. Members carry implicit values counted from 0, so
 * inserting or reordering members changes the numeric value of every member after that point.
 */
namespace Elvadex.Common.Data
{
    public enum FieldStrengthUnit
    {
        [Text("µA/m")]
        uAperm,
        [Text("mA/m")]
        mAperm,
        [Text("A/m")]
        Aperm,
        [Text("kA/m")]
        kAperm,
        pT,
        nT,
        uT,
        mT,
        T,
        [Text("mV/m")]
        mVperm,
        [Text("V/m")]
        Vperm,
        [Text("kV/m")]
        kVperm,

        [Text("%")]
        perc,

        mG,
        G,

        [Text("mW/cm²")]
        [Text1("mW/cm2")]
        mWpercm2,
        [Text("W/m²")]
        [Text1("W/m2")]
        Wperm2,
        [Text("dBµV/m")]
        dBuVperm,
        [Text("Oe")]
        OERSTED,
        [Text("mW/m²")]
        [Text1("mW/m2")]
        mWperm2,
        [Text("dBµA/m")]
        [Text1("dBuA/m")]
        dBuAperm,
        [Text("dBm")]
        dBm
    }
}
