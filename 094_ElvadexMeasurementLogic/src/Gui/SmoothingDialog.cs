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
	public class SmoothingDialog : Window, IComponentConnector
	{
		private bool isCanceled = true;

		private int smoothingFactor;

		internal IntegerUpDown SmoothingFactorControl;

		private bool _contentLoaded;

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
			Uri resourceLocator = new Uri("/Elvadex.MeasurementLogic;component/gui/smoothingdialog.xaml", UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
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
				SmoothingFactorControl = (IntegerUpDown)target;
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
	}
}
