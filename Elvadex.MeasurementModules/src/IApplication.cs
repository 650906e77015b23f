/*
 * Exposes the running session to modules: the device driver and measurement module pools, the main
 * window, the active measurement, backup saving and the session mode.
 */
using Elvadex.Hardware;
using Elvadex.MeasurementLogic;
using System.Windows;

namespace Elvadex.MeasurementModules
{
    public enum SessionMode
    {
        Normal,
        Development
    }

    public interface IApplicationSession
    {
        DeviceDriverPool DeviceDriverPool { get; }
        MeasurementModulePool MeasurementModulePool { get; }

        Window MainWindow { get; }
        MeasurementModule ActiveMeasurement { get; }
        void SaveBackup();
        SessionMode Mode { get; }
        bool IsLoadedByProjectManagement { get; }
    }
}
