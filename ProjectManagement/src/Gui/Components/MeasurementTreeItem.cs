using System.Windows.Controls;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Gui.Components
{
    /// <summary>
    /// Tree node for a single measurement under an order position, keeping the measurement it
    /// shows.
    /// </summary>
    public class MeasurementTreeItem : TreeViewItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementTreeItem"/> class.
        /// </summary>
        /// <param name="projectItem">The project item.</param>
        public MeasurementTreeItem(OrderDetailMeasurement projectItem)
        {
            ProjectItemMeasurement = projectItem;

            // The header text comes from the shared OrderBrowser helper, so every measurement node
            // is labelled alike.
            Header = OrderBrowser.GetMeasurementHeader(projectItem);
        }

        /// <summary>
        /// Gets or sets the project item.
        /// </summary>
        /// <value>The project item.</value>
        public OrderDetailMeasurement ProjectItemMeasurement { get; private set; }
    }
}
