/*
 * Indexed, named series of field-strength values sharing one settable unit.
 */
namespace Elvadex.Common.Data
{
    public interface IFieldStrengthDataSeries
    {
        FieldStrengthMagnitude GetFieldStrengthMagnitude(int i);
        FieldStrengthUnit FieldStrengthUnit { get; set; }
        int Count { get; }
        string Name { get; set; }
    }
}
