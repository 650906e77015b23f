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
	public class SuspendedMeasurementWindow : Window, IComponentConnector
	{
		private SUSPEND_MEASUREMENT_RESULT result;

		internal Button bAccept;

		private bool _contentLoaded;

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
			Uri resourceLocator = new Uri("/Elvadex.MeasurementLogic;component/gui/suspendedmeasurementwindow.xaml", UriKind.Relative);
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
				bAccept = (Button)target;
				bAccept.Click += OnAcceptClick;
				return;
			case 2:
				((Button)target).Click += OnStopClick;
				return;
			case 3:
				((Button)target).Click += OnResumeClick;
				return;
			}
			_contentLoaded = true;
		}
	}
}
