// Stand-in for Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer (Xceed AvalonDock): the stand-in's panes
// neither float nor move, so the layout saved and restored is the selected content of each pane, in XML.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager;
        }

        public void Serialize(string filepath)
        {
            XElement root = new XElement("LayoutRoot");
            foreach (LayoutPane pane in GetPanes(manager.Layout?.RootPanel))
                root.Add(new XElement(pane.GetType().Name, new XAttribute("SelectedContentIndex", pane.SelectedContentIndex)));
            root.Save(filepath);
        }

        public void Deserialize(string filepath)
        {
            List<XElement> saved = XElement.Load(filepath).Elements().ToList();
            List<LayoutPane> panes = GetPanes(manager.Layout?.RootPanel).ToList();
            for (int i = 0; i < saved.Count && i < panes.Count; i++)
            {
                if (saved[i].Name == panes[i].GetType().Name)
                    panes[i].SelectedContentIndex = (int)saved[i].Attribute("SelectedContentIndex");
            }
        }

        private static IEnumerable<LayoutPane> GetPanes(LayoutElement element)
        {
            if (element is LayoutPane pane)
                return new[] { pane };
            if (element is LayoutPanel panel)
                return panel.Children.SelectMany(GetPanes);
            return Enumerable.Empty<LayoutPane>();
        }
    }
}
