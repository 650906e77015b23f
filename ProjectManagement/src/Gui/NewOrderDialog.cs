namespace Elvadex.ProjectManagement.Gui
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Elvadex.ProjectManagement.Data;


    /// <summary>
    /// Interaction logic for NewOrderDialog.xaml
    /// </summary>
    public partial class NewOrderDialog
    {
        /// <summary>
        /// Remains true unless OK is clicked, so closing the window any other way reports a cancel.
        /// </summary>
        private bool isCanceled = true;


        /// <summary>
        /// Initializes an instance of the <see cref="NewOrderDialog" /> class.
        /// </summary>
        public NewOrderDialog()
            : base()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public Order Order
        {
            // Stays null until OK is clicked; callers check IsCanceled before reading it.
            get;
            private set;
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
            // The order is built after Close, from the text box text as typed; no check is made,
            // so an empty identifier is accepted.
            this.Close();

            this.Order = new Order();
            this.Order.Id = this.TxtId.Text;

            this.isCanceled = false;
        }
    }
}
