using System;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Elvadex.Common.Gui;

namespace Elvadex.MeasurementModules.Gui
{
	/// <summary>
	/// Window for showing a progress monitoring indication.
	/// Implements the IProgressMonitor interface.
	/// </summary>
	public partial class ProgressMonitoringWindow : Window, IProgressMonitor
	{
		/// <summary>
		/// If we have been closed, we need to know since there may be out-standing
		/// calls to the Invoke methods so that we can avoid executing them.
		/// </summary>
		private bool closed;

		/// <summary>
		/// Flag indicating whether abortion of the work is allowed.
		/// </summary>
		private bool canAbort;

		/// <summary>
		/// Thread that is aborted when the cancel button is clicked.
		/// </summary>
		private Thread abortThread;

		/// <summary>
		/// Flag indicating that a request for abortion was made.
		/// </summary>
		private bool abortRequested;

		/// <summary>
		/// Create a new window to show progress monitoring.
		/// If the canAbort flag is true then a Cancel button is
		/// displayed for abortion of a process.
		/// </summary>
		/// <param name="canAbort">Flag indicating whether abortion is to be enabled.</param>
		public ProgressMonitoringWindow(bool canAbort = false)
		{
			InitializeComponent();
			this.canAbort = canAbort;
		}

		/// <summary>
		/// Determine whether or not to display the cancel button.
		/// </summary>
		/// <returns>Visible or collapsed.</returns>
		private Visibility CancelButtonVisible()
		{
			// The cancel button is shown when either an abort thread has been assigned or the
			// window was created with abortion enabled.
			if (AbortThread == null && !canAbort)
				return Visibility.Collapsed;
			else
				return Visibility.Visible;
		}

		/// <summary>
		/// Property containing the message to be displayed to the user.
		/// </summary>
		public string Message
		{
			set
			{
				Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => MessageLabel.Content = value));
			}
			get
			{
				// Getters read the controls directly and so must be called on the window's own
				// thread.
				return (string)MessageLabel.Content;
			}
		}

        /// <summary>
        /// Property containing the progress.
        /// </summary>
        public int Progress
		{
			set
			{
                // Setting a value switches off indeterminate mode so that the value is actually
                // displayed.
                Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    if (ProgressBar.IsIndeterminate)
                        ProgressBar.IsIndeterminate = false;
                }));
                // The bar's range is 0 to 100, and WPF coerces values outside it, so 150 shows as
                // 100.
                Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => ProgressBar.Value = value));
			}
			get
			{
				return (int)ProgressBar.Value;
			}
		}

		/// <summary>
		/// Property indicating whether to have a definite progress or an
		/// indefinite progress.
		/// </summary>
		public bool ProgressIntermediate
		{
			set
			{
				Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => ProgressBar.IsIndeterminate = value));
			}
			get
			{
				return ProgressBar.IsIndeterminate;
			}
		}

		/// <summary>
		/// Show the progess dialog box.
		/// </summary>
		public void Show()
		{
			if (!closed)
			{
				Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
				{
					CancelButton.Visibility = CancelButtonVisible();
					// ShowDialog is modal, so the Invoke blocks the calling thread until the
					// window is closed.
					base.ShowDialog();
				}));
			}
		}

		/// <summary>
		/// ShowDialog implementation for IProgressMonitor interface.
		/// </summary>
		public void ShowDialog()
		{
			Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
			{
				CancelButton.Visibility = CancelButtonVisible();
				base.ShowDialog();
			}));
		}

		/// <summary>
		/// Close this progress dialog.
		/// </summary>
		public void Close()
		{
			if (!closed)
			{
				Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
				{
					base.Close();
				}));
				// Set after the close has run, so a later Show call does nothing once the window
				// is closed.
				closed = true;
			}
		}

		/// <summary>
		/// The thread to abort - property set by owner to be the
		/// thread to abort.
		/// </summary>
		public Thread AbortThread
		{
			set
			{
				abortThread = value;
				// Touches the button directly, so this must be set on the window's thread.
				CancelButton.Visibility = CancelButtonVisible();
			}
			get
			{
				return abortThread;
			}
		}

		/// <summary>
		/// When the abort button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AbortButtonClick(object sender, RoutedEventArgs e)
		{
			this.Cursor = Cursors.Wait;
			Thread abortThread = AbortThread;
			if (abortThread != null)
				abortThread.Abort();
			// This records the request only; it does not mean the aborted thread has finished.
			abortRequested = true;
		}

		/// <summary>
		/// Flag indicating whether the progress dialog should be aborted.
		/// </summary>
		public bool IsAborted
		{
			get
			{
				return abortRequested;
			}
		}
    }
}
