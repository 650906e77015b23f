/*
 * Callback delivering a params batch of unitless field-strength items, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void FieldStrengthUnitLessDataHandler(params FieldStrengthUnitLessItem[] data);
}
