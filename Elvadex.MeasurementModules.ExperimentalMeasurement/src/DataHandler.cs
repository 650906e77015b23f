/*
 * Computes the per-position results of a frequency-scan measurement: each non-reference position's
 * deviation from the reference position, and a field-strength or level series built from cable
 * loss and, if present, the receive antenna factor. Paste imports traces into one position,
 * recomputes that position's results and then refreshes the UI. Settings and measurement data are
 * read through the owning module on every access, so each computation uses the current values.
 * RecalculateResults runs the field-strength or level pass over all positions before the deviation
 * pass.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement
{
    public class DataHandler : DataHandlerAdapter, IPasteTrace
	{
		private readonly ExperimentalMeasurementImpl MeasurementLogic;

		public DataHandler(ExperimentalMeasurementImpl measurementModule) : base(measurementModule.Instruments)
		{
			MeasurementLogic = measurementModule;
		}

		/// <summary>
		/// Re-read on every access, so changes to the module's settings take effect without
		/// rebuilding this handler.
		/// </summary>
		private MeasurementSettings Settings => MeasurementLogic.MeasurementLogic.MeasurementSettings;

		private MeasurementData<XYDataSeries> MeasurementData => MeasurementLogic.MeasurementData;

		#region IPasteTrace

		[MethodImpl(MethodImplOptions.NoInlining)]
        public void Paste(MeasurementPositionData<XYDataSeries> position)
        {
            // The settings are cast to the frequency-scan type, so any other settings type throws
            // here. Pasting comes first, so the results and the UI refresh see the pasted traces.
            CopyPaste.PasteTraces(position, ((FrequencyScanMeasurementSettings)Settings).FrequencyRange, ((FrequencyScanMeasurementSettings)Settings).GetFrequencyTable(null));
            ComputeResults(position);
			MeasurementLogic.UpdateUI();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public void ComputeResults(MeasurementPositionData<XYDataSeries> position)
        {
            FactorData antennaFactor = Utils.GetFactorData(Settings.ReceiveAntennaFactor);
            List<FactorData> cableLoss = Settings.CableLossFactor;

			// A reference position affects the deviation of every other position, so all of them
			// are recalculated. Otherwise only this position's deviation is computed.
			if (position.IsReference)
            {
				RecalculateDeviation();
			}
            else if (position.ActiveTrace != null)
			{
				position.ActiveTrace.ResultData = ResultCalculation.CalculateDeviation(MeasurementData.ReferencePosition, position, false);
			}

			if (position.ActiveTrace != null)
            {
				// The active trace's series must be a FrequencyLogMagnitudeSeries, or this cast
				// throws.
				FrequencyLogMagnitudeSeries siteData = (FrequencyLogMagnitudeSeries)position.ActiveTrace.DataSeries;
                position.ActiveTrace.ResultsData1 = ComputeFieldStrengthOrLevel(siteData, antennaFactor, cableLoss);
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RecalculateDeviation()
        {
            foreach (var position in MeasurementData.PositionsData)
            {
				// The reference position gets no deviation, and any earlier value is cleared.
				// Positions without an active trace are skipped.
				if (position.IsReference)
				{
					if (position.ActiveTrace != null)
					{
						position.ActiveTrace.ResultData = null;
					}
				}
				else if (position.ActiveTrace != null)
				{
					position.ActiveTrace.ResultData = ResultCalculation.CalculateDeviation(MeasurementData.ReferencePosition, position, false);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RecalculateFieldStrengthOrLevel()
        {
            FactorData antennaFactor = Utils.GetFactorData(Settings.ReceiveAntennaFactor);
			List<FactorData> cableLoss = Settings.CableLossFactor;
			foreach (var position in MeasurementData.PositionsData)
            {
                if (position.ActiveTrace != null)
                {
                    position.ActiveTrace.ResultsData1 = ComputeFieldStrengthOrLevel((FrequencyLogMagnitudeSeries)position.ActiveTrace.DataSeries, antennaFactor, cableLoss);
                }
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RecalculateResults()
        {
            RecalculateFieldStrengthOrLevel();
            RecalculateDeviation();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public FrequencyLogMagnitudeSeries ComputeFieldStrengthOrLevel(FrequencyLogMagnitudeSeries siteData, FactorData antenaFactorData, List<FactorData> cableLossFactor)
		{
			// Returns null when no cable loss data is available, whatever the antenna factor. When
			// cable loss exists, antenna factor data selects field strength, and its absence
			// selects level.
			FrequencyLogMagnitudeSeries results = null;
			bool isCableLossAvailable = ResultCalculation.IsDataAvailable(cableLossFactor);
			bool isAntennaFactorAvailable = ResultCalculation.IsDataAvailable(antenaFactorData);
			if (isCableLossAvailable)
			{
				string mode = GetKalibrierungsArt();
				if (MeasurementLogic.IsAdvancedMode)
                {
					// Only warns, and only in advanced mode. The calculation goes on, and the
					// uncertainty stays null because the mode cannot match KG.
					if (String.IsNullOrEmpty(mode?.Trim()))
					{
						ApplicationMessageHandler.ShowWarningMessage("Art is not set in the Measurement Info -> no uncertainty can be calculated.", null);
					}
				}

				UncertaintyCalculation uncertainty = null;

				if (isAntennaFactorAvailable)
				{
					results = ResultCalculation.ComputeFieldStrength(siteData, antenaFactorData, cableLossFactor);

					// The mode must equal the KG enum name exactly, with no trimming or case
					// folding. Any other mode leaves uncertainty null, so UncertaintyValues ends
					// up null.
					if (MeasurementProjectTypes.KalibrierungsArt.KG.ToString().Equals(mode))
					{
						var model = GetReceiverModel();

						uncertainty = UncertaintyDefinitionHandler.GetKammgeneratorUncertaintyCalculationFieldstrength(model);
					}
				}
				else
				{
					results = ResultCalculation.ComputeLevel(siteData, cableLossFactor);

					var deviceUnderTest = Settings.DevicesUnderTest.Selected;
					// The result label is replaced only for a coaxial device under test.
					if (deviceUnderTest is CoaxialDevice && (results != null))
                    {
						results.YLabel = deviceUnderTest.ResultName;
					}

					if (MeasurementProjectTypes.KalibrierungsArt.KG.ToString().Equals(mode))
					{
						var model = GetReceiverModel();
						uncertainty = UncertaintyDefinitionHandler.GetKammgeneratorUncertaintyCalculationLogMagnitude(model);
					}
				}

                if (results != null)
                {
					// With no uncertainty definition, the null-conditional call sets
					// UncertaintyValues to null.
					results.UncertaintyValues = uncertainty?.GetUncertainty(results);
				}
			}

			return results;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetKalibrierungsArt()
        {
			// Gives null when the parameter is missing. The category lookup itself is not
			// null-checked.
			var parameter = MeasurementLogic.MeasurementInfo.GetCategoryData("Order").GetParameter("Art (LE-dB)");
			if (parameter != null)
            {
				return parameter.ValueAsString;
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetReceiverModel()
		{
			// Falls back to the second device name. It can still return null if neither device has
			// a model.
			var model = Instruments.GetDeviceModel("Receiver LF");
			if (model == null)
            {
				model = Instruments.GetDeviceModel("Spectrum Analyzer SF");
			}

			return model;
		}

		#endregion

	}
}
