using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Elvadex.MeasurementLogic.Gui
{
	public partial class SuspendedMeasurementWindow : Window, IComponentConnector
	{
		private SUSPEND_MEASUREMENT_RESULT result;

		public SUSPEND_MEASUREMENT_RESULT Result
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return result;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SuspendedMeasurementWindow()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetAcceptEnabled(bool enabled)
		{
			bAccept.IsEnabled = enabled;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnResumeClick(object sender, RoutedEventArgs e)
		{
			result = SUSPEND_MEASUREMENT_RESULT.RESUME;
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnStopClick(object sender, RoutedEventArgs e)
		{
			result = SUSPEND_MEASUREMENT_RESULT.STOP;
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAcceptClick(object sender, RoutedEventArgs e)
		{
			result = SUSPEND_MEASUREMENT_RESULT.ACCEPT;
			Close();
		}
	}
}
