/*
 * Two callbacks: one carries an integer percent done, the other carries nothing.
 */
namespace Elvadex.MeasurementLogic.Modules
{
    public delegate void TaskProgressHandler(int percentDone);
    public delegate void TaskStatusHandler();
}
