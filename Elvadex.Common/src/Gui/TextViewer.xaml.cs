/*
 * Window that shows a string in its text box and closes from its close button; the Text property
 * reads and writes the box's contents directly.
 */
using System.Windows;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Interaction logic for TextViewer.xaml
    /// </summary>
    public partial class TextViewer : Window
    {
        public TextViewer()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Contents.
        /// </summary>
        public string Text
        {
            get { return TextBox.Text; }
            set { TextBox.Text = value; }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
