/*
 * A settings control with a label and an Open button. Clicking the button calls whichever factory
 * delegates are set, casts each result to a Windows Forms form or a WPF window, attaches GUIClosed
 * to its Closed event and shows it topmost. Any exception from a delegate, cast or show is
 * reported through ApplicationMessageHandler, and the other delegate still runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Elvadex.Hardware;

using Elvadex.Common;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for OpenGUIElement.xaml
    /// </summary>
    public partial class OpenGUIElement : UserControl
    {
        /// <summary>
        /// The handler is attached only to windows opened after it is subscribed.
        /// </summary>
        public event EventHandler GUIClosed;

        public OpenGUIElement()
        {
            ApplicationTheme.SetTheme(this);
            InitializeComponent();
        }

        public string Label
        {
            // Returns null when there is no content, otherwise the content's string form.
            get { return LabelControl.Content == null ? null : LabelControl.Content.ToString(); }
            set { LabelControl.Content = value; }
        }


        public CreateGUI GuiControl
        {
            get; set;
        }

        public CreateGUIWpf GuiControlWpf
        {
            get; set;
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            if (GuiControl != null)
            {
                try
                {
                    // If the delegate returns something other than a Form, the cast throws and the
                    // catch below reports it.
                    System.Windows.Forms.Form form = (System.Windows.Forms.Form)GuiControl();
                    if (GUIClosed != null)
                        form.Closed += new EventHandler(GUIClosed);
                    form.TopMost = true;
                    form.Show();
                    form.Focus();
                }
                catch (Exception ex)
                {
                    ApplicationMessageHandler.ShowError(ex);
                }
            }
            // This is checked separately from GuiControl, so if both delegates are set, one click
            // opens two windows.
            if (GuiControlWpf != null)
            {
                try
                {
                    System.Windows.Window window = (System.Windows.Window)GuiControlWpf();
                    if (GUIClosed != null)
                        window.Closed += new EventHandler(GUIClosed);
                    // The owner is null when no WPF Application exists.
                    window.Owner = System.Windows.Application.Current != null ? System.Windows.Application.Current.MainWindow : null;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Topmost = true;
                    window.Show();
                    window.Focus();
                }
                catch (Exception ex)
                {
                    ApplicationMessageHandler.ShowError(ex);
                }
            }
        }
    }
}
