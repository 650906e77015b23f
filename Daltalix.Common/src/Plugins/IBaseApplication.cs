namespace Daltalix.Plugins
{
    /// <summary>
    /// The program that hosted the plug-ins of the previous generation; handed to a plug-in's
    /// constructor. Reading a plug-in's file needs nothing from it (callers pass null).
    /// </summary>
    public interface IBaseApplication
    {
    }
}
