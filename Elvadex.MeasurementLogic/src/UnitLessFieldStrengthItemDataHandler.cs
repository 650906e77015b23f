/*
 * Callback delivering a params batch of FieldStrengthFieldStrengthItem values, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void UnitLessFieldStrengthItemDataHandler(params FieldStrengthFieldStrengthItem[] data);
}
