/*
 * Contract for saving state and loading it back from a measurement module.
 */
namespace Elvadex.MeasurementModules.Gui
{
    public interface ISaveLoad
    {
        void Save();
        void Load(MeasurementModule _measurement);             
    }
}
