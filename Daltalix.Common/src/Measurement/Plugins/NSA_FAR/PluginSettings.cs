namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    /// <summary>
    /// The settings of a frmNSA_FAR plug-in file (see Daltalix.Measurement.Settings.PluginSettings).
    /// </summary>
    public class PluginSettings : Daltalix.Measurement.Settings.PluginSettings
    {
    }
}
