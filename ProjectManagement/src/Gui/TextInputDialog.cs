namespace Elvadex.ProjectManagement.Gui
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Elvadex.Common;


    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog
    {
        /// <summary>
        /// Starts true so that closing by Cancel, the title bar close button or any path other than
        /// an accepted OK reports the dialog as canceled.
        /// </summary>
        private bool isCanceled = true;


        /// <summary>
        /// Occurs when the dialog is closed. Can be used to validate the input.
        /// </summary>
        public event DataValidator<string> TextValidator;


        /// <summary>
        /// Initializes an instance of the <see cref="TextInputDialog" /> class.
        /// </summary>
        public TextInputDialog()
            : base()
        {
            this.InitializeComponent();

            // Passing null hides the optional label through the LabelText setter, so a caller that
            // sets neither gets only the text box.
            this.MessageText = null;
            this.LabelText = null;

            this.TxtSubject.Focus();
        }


        /// <summary>
        /// Gets or sets the message text.
        /// </summary>
        /// <value>The message text.</value>
        public string MessageText
        {
            get
            {
                return (string)this.MessageLabel.Content;
            }
            set
            {
                this.MessageLabel.Content = value;
            }
        }


        /// <summary>
        /// Gets or sets the label text.
        /// </summary>
        /// <value>The label text.</value>
        public string LabelText
        {
            get
            {
                return (string)this.TextLabel.Content;
            }
            set
            {
                this.TextLabel.Content = value;

                // A null label collapses rather than hides, so it takes no space and the dialog
                // sizes to content without a blank row.
                if (value != null)
                {
                    this.TextLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.TextLabel.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get
            {
                return this.TxtSubject.Text;
            }
            set
            {
                this.TxtSubject.Text = value;
                // Places the caret after preset text so typing continues at the end instead of at
                // the start.
                this.TxtSubject.CaretIndex = this.TxtSubject.Text.Length;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is canceled.
        /// </summary>
        /// <value><c>true</c> if this instance is canceled; otherwise, <c>false</c>.</value>
        public bool IsCanceled
        {
            get
            {
                return this.isCanceled;
            }
        }


        /// <summary>
        /// Handles the click event of the cancel button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Handles the click event of the OK button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // A supplied validator replaces the empty check entirely, so it decides alone whether
            // an empty value is allowed; returning false keeps the dialog open.
            if (this.TextValidator != null)
            {
                if (!this.TextValidator(this.TxtSubject.Text))
                {
                    return;
                }
            }
            else if (string.IsNullOrEmpty(this.TxtSubject.Text))
            {
                ApplicationMessageHandler.ShowError("Value must not be empty.");
                return;
            }

            // Set before closing so a caller reading IsCanceled after the window has closed sees
            // the accepted state.
            this.isCanceled = false;

            this.Close();
        }


        /// <summary>
        /// Handles the KeyDown event of the TxtSubject control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TxtSubjectKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same check as OK, so a rejected value leaves the dialog open here
            // too.
            if (e.Key == Key.Return)
            {
                ButtonOkClick(sender, e);
            }
        }
    }
}
