/*
 * A quantity with text value, unit string, default-unit value and conversion by unit name.
 */
using System;

namespace Elvadex.Common.Data
{
    public interface IMagnitude
    {
        String ValueAsString { get; set;}
        String UnitString { get; }

        decimal? ValueInDefaultUnit { get; set; }

        decimal? GetValueInUnit(String unit);

    }
}
