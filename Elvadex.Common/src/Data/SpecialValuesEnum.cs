/*
 * Special value modes with explicit values 0 to 4, unaffected by reordering.
 */
namespace Elvadex.Common.Data
{
    public enum SpecialValuesEnum
    {
        Auto=0,
        Param=1,
        None=2,
        Measured=3,
        ICNIRP=4
    }
}
