/*
 * Receives error and info text to show to the user.
 */
namespace Elvadex.MeasurementModules.Gui
{
    public interface IMessageDisplay
    {
        void SetErrorMessage(string txt);
        void SetInfoMessage(string txt);
    }
}
