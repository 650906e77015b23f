/*
 * Shows an entry's name in a text box, and its button has the handler edit the entry, then
 * refreshes the name and raises EntryEditingFinished with that handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    #region Element

    public partial class EntryOpenElement : UserControl
    {
        #region Construction

        /// <summary>
        /// The action must not be null, because its name is read as soon as the control is built.
        /// </summary>
        public EntryOpenElement (EntryActionHandler action)
        {
            EntryHandler = action;
            InitializeComponent();
            InputControl.Text = EntryHandler.GetEntryName();
        }

        #endregion
        #region Properties

        public EntryActionHandler EntryHandler { get; private set; }
    
        #endregion
        #region Methods

        protected void ButtonControl_Click (Object o, RoutedEventArgs ea)
        {
            if (EntryHandler == null) return;

            try
            {
                EntryHandler.EditEntry();
                InputControl.Text = EntryHandler.GetEntryName();
                if (EntryEditingFinished != null)
                    EntryEditingFinished(EntryHandler);
            }
            catch (Exception ex)
            {
                // A failure while editing skips the refresh and the event, and is shown to the
                // user instead of being thrown.
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        #endregion
        #region Events

        public event DataChangedHandler<EntryActionHandler> EntryEditingFinished;

        #endregion
    }

    #endregion
}
