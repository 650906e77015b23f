/*
 * Window that shows a centered message in a RichTextBox, optionally followed by a clickable link.
 * Clicking the link opens its address with the system's default handler, and the OK button closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Interaction logic for HyperlinkMessageBox.xaml
    /// </summary>
    public partial class WebLinkMessageBox : Window
    {
        public WebLinkMessageBox(string title, string msg, string linkName = null, string address = null)
            : this()
        {
            Title = title;
            FlowDocument flowDoc = new FlowDocument();
            Hyperlink link = null;
            // The link is built only when both its text and address are given; otherwise only the
            // message is shown.
            if (linkName != null && address != null)
            {
                link = new Hyperlink();
                link.Inlines.Add(linkName);
                link.NavigateUri = new System.Uri(address);
                link.RequestNavigate += Hyperlink_OnRequestNavigate;
            }
            Paragraph paragraph = new Paragraph();
            paragraph.TextAlignment = TextAlignment.Center;
            paragraph.Inlines.Add(msg);
            if (link != null)
            {
                paragraph.Inlines.Add(link);
            }
            flowDoc.Blocks.Add(paragraph);
            RichTextBox.Document = flowDoc;
        }

        /// <summary>
        /// Loads the XAML layout; the public constructor chains here first so RichTextBox exists
        /// before its document is set.
        /// </summary>
        protected WebLinkMessageBox()
        {
            InitializeComponent();
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the navigation as handled, so the Hyperlink does not navigate by itself.
            e.Handled = true;
        }
    }
}
