/*
 * A control that holds one transmit antenna height settings object and, on assignment, hands its
 * horizontal and vertical lower and upper parts on.
 */
using System.Windows;
using System.Windows.Controls;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.NSA_SAC.Gui
{
	/// <summary>
	/// Interaction logic for TransmitAntennaHeightPanel.xaml
	/// </summary>
	public partial class TransmitAntennaHeightPanel : UserControl
	{
		TransmitAntennaHeightSettings parameter;

		public TransmitAntennaHeightPanel()
		{
			InitializeComponent();
		}

		public TransmitAntennaHeightSettings Parameter
		{
			get
			{
				return parameter;
			}
			set
			{
				// The value is stored first, so a null value is kept and then fails when its first
				// part is read.
				parameter = value;
				Hl.Parameter = parameter.HorizontalLower;
				Hu.Parameter = parameter.HorizontalUpper;
				Vl.Parameter = parameter.VerticalLower;
				Vu.Parameter = parameter.VerticalUpper;
			}
		}
	}
}
