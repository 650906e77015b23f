/*
 * Shows a GTEM cell configuration as controls in ControlsPanel. Assigning CellConfig rebuilds the
 * panel from the new value: a normalized field strength control, bound through a nested accessor
 * that reads and writes the configuration itself, then the maximum power controls.
 */
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	/// Interaction logic for GTEMCellControl.xaml
	/// </summary>
	public partial class GTEMCellControl : UserControl
	{
		bool firstDisplay = false;


		GTEMCellConfig cellConfig;


		/// <summary>
		/// Constructor.
		/// </summary>
		public GTEMCellControl() :
			base()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Cell configuration to be visualized.
		/// </summary>
		public GTEMCellConfig CellConfig
		{
			get { return this.cellConfig; }
			set
			{
				// Runs before the field is updated, so the rebuild uses the incoming value.
				this.RefreshDisplay(value);
				this.firstDisplay = false;
				this.cellConfig = value;
			}
		}


		private void RefreshDisplay(GTEMCellConfig o)
		{
			IEnumerator<UIElement> de;

			if (this.firstDisplay)
			{
				return;
			}

			// Clearing first stops controls from an earlier configuration from piling up.
			this.ControlsPanel.Children.Clear();
			// The cast fixes the argument's static type, which decides which
			// CreateSingleFactorControl overload is bound.
			this.ControlsPanel.Children.Add(Tools.CreateSingleFactorControl((FactorDataGenericAccessor<XYDataSeries>)new NormalizedFieldstrengthAccessor(o)));


			de = Tools.CreateSingleFactorControl(new FactorDataBundle[] { o.MaximumPower }).GetEnumerator();
			// The finally block disposes the enumerator even when adding a control throws.
			try
			{
				while (de.MoveNext())
				{
					this.ControlsPanel.Children.Add(de.Current);
				}
			}
			finally
			{
				de.Dispose();
			}
		}


		/// <summary>
		/// Gives access to the normalized field strength of a cell configuration.
		/// </summary>
		private class NormalizedFieldstrengthAccessor : FactorDataGenericAccessor<XYDataSeries>
		{
			private GTEMCellConfig cellConfig;


			public NormalizedFieldstrengthAccessor(GTEMCellConfig o)
			{
				this.cellConfig = o;
			}


			public FactorDataGeneric<XYDataSeries> FactorData
			{
				get { return this.cellConfig.NormalizedFieldstrength; }
				// Throws InvalidCastException unless the value is a
				// NormalizedFieldstrengthFactorGeneric.
				set { this.cellConfig.NormalizedFieldstrength = (NormalizedFieldstrengthFactorGeneric)(object)value; }
			}
		}
	}
}
