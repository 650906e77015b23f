using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Elvadex.MeasurementLogic.Gui
{
	public class CommentDialog : Window, IComponentConnector
	{
		private bool isCanceled = true;

		private string text;

		internal TextBox TextBox;

		private bool _contentLoaded;

		public bool IsCanceled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isCanceled;
			}
		}

		public string Text
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return text;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CommentDialog()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			Accept();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Accept()
		{
			isCanceled = false;
			text = TextBox.Text;
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				Accept();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public new void ShowDialog()
		{
			base.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(ShowDialogInternal), new object[0]);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/Elvadex.MeasurementLogic;component/gui/commentdialog.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				TextBox = (TextBox)target;
				TextBox.KeyUp += OnTextBoxKeyUp;
				return;
			case 2:
				((Button)target).Click += OnOkClick;
				return;
			case 3:
				((Button)target).Click += OnCancelClick;
				return;
			}
			_contentLoaded = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowDialogInternal()
		{
			TextBox.Focus();
			base.ShowDialog();
		}
	}
}
