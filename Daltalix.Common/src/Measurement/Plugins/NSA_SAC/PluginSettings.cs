namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    /// <summary>
    /// The settings of a frmNSA_SAC plug-in file (see Daltalix.Measurement.Settings.PluginSettings).
    /// </summary>
    public class PluginSettings : Daltalix.Measurement.Settings.PluginSettings
    {
    }
}
