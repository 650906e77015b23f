/*
 * Tree node that displays the given name as its header, with no other behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.ProjectManagement.Gui.Components
{
    public class CategoryTreeItem : TreeViewItem
    {
        public CategoryTreeItem(string name)
        {
            Header = name;
        }
    }
}
