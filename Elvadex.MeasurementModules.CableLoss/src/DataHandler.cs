/*
 * Computes result series for a cable-loss measurement by comparing each position's active trace
 * with the active trace of the reference position. Paste imports traces, computes results for the
 * pasted position and refreshes the UI. When the reference position changes, every non-reference
 * position with an active trace is recalculated, because their results all depend on it. The kind
 * of result, its Y label and the uncertainty model all follow the selected device under test, and
 * the uncertainty model is also keyed by the instrument model.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementModules.CableLoss
{
	public class DataHandler : DataHandlerAdapter, IPasteTrace
	{
		private readonly CableLossImpl MeasurementModule;

		public DataHandler(CableLossImpl measurementModule) : base(measurementModule.Instruments)
		{
			MeasurementModule = measurementModule;
		}

		private MeasurementSettings Settings => MeasurementModule.MeasurementLogic.MeasurementSettings;

		private MeasurementData<XYDataSeries> MeasurementData => MeasurementModule.MeasurementData;

		public void Paste(MeasurementPositionData<XYDataSeries> position)
		{
			// The cast picks the GetFrequencyTable overload that takes a DevicesCombination, and
			// null is passed to it.
			CopyPaste.PasteTraces(position, Settings.FrequencyRange, Settings.GetFrequencyTable((DevicesCombination)null));
			ComputeResults(position);
			MeasurementModule.UpdateUI();
		}

		public void ComputeResults(MeasurementPositionData<XYDataSeries> position)
		{
			// A reference position gets no result of its own; changing it affects every other
			// position, so all of them are recomputed.
			if (position.IsReference)
			{
				RecalculateDeviation();
				return;
			}
			if (position.ActiveTrace != null)
			{
				// The result is set to null when the reference position has no active trace.
				position.ActiveTrace.ResultData = CalculateDeviation(MeasurementData.ReferencePosition, position);
			}
		}

		public void RecalculateDeviation()
		{
			foreach (MeasurementPositionData<XYDataSeries> positionsDatum in MeasurementData.PositionsData)
			{
				if (positionsDatum.IsReference)
				{
					continue;
				}
				if (positionsDatum.ActiveTrace == null)
				{
					continue;
				}
				positionsDatum.ActiveTrace.ResultData = CalculateDeviation(MeasurementData.ReferencePosition, positionsDatum);
			}
		}

		public void RecalculateResults()
		{
			RecalculateDeviation();
		}

		public void ComputeResults(MeasurementPositionTraceData<XYDataSeries> trace)
		{
			// Unlike the position overload, a missing reference trace leaves the trace's existing
			// ResultData unchanged here.
			if (trace != null && MeasurementData.ReferencePosition.ActiveTrace != null)
			{
				trace.ResultData = CalculateDeviation(MeasurementData.ReferencePosition.ActiveTrace.DataSeries, trace.DataSeries);
			}
		}

		public XYDataSeries CalculateDeviation(MeasurementPositionData<XYDataSeries> referencePosition, MeasurementPositionData<XYDataSeries> currentPosition)
		{
			if (!currentPosition.IsReference && referencePosition.ActiveTrace != null && currentPosition.ActiveTrace != null)
			{
				MeasurementPositionTraceData<XYDataSeries> activeTrace = referencePosition.ActiveTrace;
				MeasurementPositionTraceData<XYDataSeries> activeTrace2 = currentPosition.ActiveTrace;
				// Both series must be FrequencyLogMagnitudeSeries, otherwise these casts throw
				// InvalidCastException.
				return CalculateDeviation((FrequencyLogMagnitudeSeries)activeTrace.DataSeries, (FrequencyLogMagnitudeSeries)activeTrace2.DataSeries);
			}
			return null;
		}

		public XYDataSeries CalculateDeviation(XYDataSeries referenceSeries, XYDataSeries series)
		{
			if (referenceSeries == null || series == null)
			{
				return null;
			}
			// These are the defaults: a "Deviation" label, non-impedance values and the generic
			// cable-loss uncertainty. They stay in effect for any device type not matched below.
			bool isImpedanceValues = false;
			string valuesName = "Deviation";
			UncertaintyCalculation uncertaintyCalculation = UncertaintyDefinitionHandler.GetCableLossUncertaintyCalculation(GetInstrumentModel());
			DeviceUnderTest deviceUnderTest = Settings.DevicesUnderTest.Selected;
			if (deviceUnderTest is Cable || deviceUnderTest is Attenuator || deviceUnderTest is Coupler || deviceUnderTest is Other)
			{
				valuesName = deviceUnderTest.ResultName;
			}
			else if (deviceUnderTest is Amplifier)
			{
				isImpedanceValues = true;
				valuesName = deviceUnderTest.ResultName;
			}
			else if (deviceUnderTest is BCIProbe)
			{
				isImpedanceValues = true;
				valuesName = deviceUnderTest.ResultName;
				uncertaintyCalculation = UncertaintyDefinitionHandler.GetCableLossBCIProbeUncertaintyCalculation(GetInstrumentModel());
			}
			XYDataSeries xYDataSeries;
			// A current probe gets a transfer impedance instead of a deviation, so
			// isImpedanceValues and valuesName are not used on this path.
			if (deviceUnderTest is CurrentProbe)
			{
				xYDataSeries = ResultCalculation.CalculateTransferImpedance(referenceSeries, series);
				if (xYDataSeries == null)
				{
					return null;
				}
				xYDataSeries.YLabel = deviceUnderTest.ResultName;
				uncertaintyCalculation = UncertaintyDefinitionHandler.GetCableLossCurrentProbeUncertaintyCalculation(GetInstrumentModel());
			}
			else
			{
				xYDataSeries = ResultCalculation.CalculateDeviation(referenceSeries, series, isImpedanceValues);
				if (xYDataSeries == null)
				{
					return null;
				}
				xYDataSeries.YLabel = valuesName;
			}
			// If no uncertainty calculation exists for the instrument model, UncertaintyValues
			// becomes null.
			xYDataSeries.UncertaintyValues = uncertaintyCalculation?.GetUncertainty(xYDataSeries);
			return xYDataSeries;
		}

		private string GetInstrumentModel()
		{
			// The network analyzer's model takes precedence; the power meter's model is the
			// fallback, and null comes back if neither is found.
			string model = Instruments.GetDeviceModel("Network Analyzer");
			if (model != null)
			{
				return model;
			}
			return Instruments.GetDeviceModel("Power Meter");
		}
	}
}
