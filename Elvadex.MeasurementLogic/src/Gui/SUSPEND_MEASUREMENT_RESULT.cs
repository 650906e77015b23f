/*
 * Three outcomes of a suspended measurement: RESUME, ACCEPT and STOP, valued 0 to 2.
 */
namespace Elvadex.MeasurementLogic.Gui
{
    public enum SUSPEND_MEASUREMENT_RESULT
    {
        RESUME,
        ACCEPT,
        STOP
    }
}
