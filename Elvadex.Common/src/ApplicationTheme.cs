using System;
using System.Windows;

namespace Elvadex.Common
{
    /// <summary>
    /// The look shared by the GUI parts: the resource dictionaries of Elvadex.Common (src/Gui).
    /// </summary>
    public static class ApplicationTheme
    {
        public static void SetTheme(FrameworkElement element)
        {
            element.AddResourceDictionary("GuiResources.xaml");
        }

        /// <summary>
        /// Merges the named resource dictionary of Elvadex.Common into the element's resources.
        /// </summary>
        public static void AddResourceDictionary(this FrameworkElement element, string name)
        {
            element.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("/Elvadex.Common;component/src/Gui/" + name, UriKind.Relative)
            });
        }
    }
}
