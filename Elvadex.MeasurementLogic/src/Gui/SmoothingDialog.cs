using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace Elvadex.MeasurementLogic.Gui
{
	public partial class SmoothingDialog : Window, IComponentConnector
	{
		private bool isCanceled = true;

		private int smoothingFactor;

		public int SmoothingFactor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return smoothingFactor;
			}
		}

		public bool IsCanceled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isCanceled;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SmoothingDialog()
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
			isCanceled = false;
			smoothingFactor = SmoothingFactorControl.Value.Value;
			Close();
		}
	}
}
