/*
 * WPF panel that takes an antenna-height settings object and hands its receive and transmit
 * heights to two child editors.
 */
using System.Windows.Controls;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui
{
	public partial class AntennaHeightsPanel : UserControl
	{
		private AntennaHeightSettings parameter;

		public AntennaHeightsPanel()
		{
			InitializeComponent();
		}

		public AntennaHeightSettings Parameter
		{
			get
			{
				return parameter;
			}
			set
			{
				// The child editors get their values only when a settings object is assigned here.
				parameter = value;
				RXHeight.Parameter = parameter.RxHeight;
				TXHeight.Parameter = parameter.TxHeight;
			}
		}
	}
}
