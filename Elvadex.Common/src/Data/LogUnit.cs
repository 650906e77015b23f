/*
 * Logarithmic and related units used to tag values. Text gives the display string and Text1 an
 * ASCII spelling where the display form uses µ, ² or similar. None displays as "1", and VSWR, Ohm
 * and degree sit in the same list as the dB units. Values are implicit from 0, so inserting or
 * reordering members shifts every later value.
 */
namespace Elvadex.Common.Data
{
    public enum LogUnit
    {
        [Text("1")]
        None,
        [Text("dB")]
        dB,
        [Text("dBm")]
        dBm,
        [Text("dBi")]
        dBi,
        [Text("dB/m")]
        dBperm,
        [Text("dB/m²")]
        [Text1("dB/m2")]
        dBperm2,
        [Text("dBm²")]
        [Text1("dBm2")]
        dBm2,
        [Text("dBµV/m")]
        dBuVperm,
        [Text("dB/Ω")]
        dBperOhm,
        [Text("dBΩ")]
        dBOhm,
        [Text("dB/Ωm")]
        dBperOhmm,
        [Text("dBm²/S²")]
        [Text1("dBm2/S2")]
        dBm2perS2,
        [Text("dBS²/m²")]
        [Text1("dBS2/m2")]
        dBS2perm2,
        [Text("dBS/m")]
        dBSperm,
        [Text("dBµV")]
        [Text1("dBuV")]
        dBuV,
        [Text("dBmV")]
        dBmV,
        [Text("dBV")]
        dBV,
        [Text("dBW")]
        dBW,
        [Text("dBpW")]
        dBpW,
        [Text("dBµA/m")]
        [Text1("dBuA/m")]
        dBuAperm,
        [Text("VSWR")]
        VSWR,
        [Text("Ω")]
        Ohm,
        [Text("°")]
        degree
    }
}
