// Stand-in for Xceed.Wpf.AvalonDock.DockingManager (Xceed AvalonDock): shows its layout in the plainest form, without
// floating or moving panes: panels as grid rows or columns, each pane as a tab control of its contents.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot layout;

        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                layout = value;
                if (IsInitialized)
                    Content = layout?.RootPanel?.CreateView();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Content = layout?.RootPanel?.CreateView();
        }
    }
}
