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
	public partial class CommentDialog : Window, IComponentConnector
	{
		private bool isCanceled = true;

		private string text;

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
		private void ShowDialogInternal()
		{
			TextBox.Focus();
			base.ShowDialog();
		}
	}
}
