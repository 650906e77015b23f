using System.Windows.Controls;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Column header with the column name and a unit selector.
    /// </summary>
    public partial class UnitEditingDataGridColumnHeader : UserControl
    {
        public UnitEditingDataGridColumnHeader()
        {
            InitializeComponent();
        }
    }
}
