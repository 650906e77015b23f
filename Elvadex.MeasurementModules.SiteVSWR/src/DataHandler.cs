using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;
using Elvadex.Common.Data;
using Daltalix.Measurement.Plugins;

namespace Elvadex.MeasurementModules.SiteVSWR
{
    /// <summary>
    /// Class for handling measurement data.
    /// </summary>
    public class DataHandler : DataHandlerAdapter, IPasteTrace
    {
        private readonly SiteVSWRImpl MeasurementSetup;

        public DataHandler(SiteVSWRImpl measurementSetup) : base(measurementSetup.Instruments)
        {
            MeasurementSetup = measurementSetup;
        }

        private MeasurementSettings Settings => MeasurementSetup.MeasurementLogic.MeasurementSettings;

        /// <summary>
        /// Pastes copied traces to the measurement position.
        /// </summary>
        /// <param name="position">Position to paste into</param>
        public void Paste(MeasurementPositionData<XYDataSeries> position)
        {
            // Clearing first means pasted traces replace the position's old traces rather than
            // being appended to them.
            position.TraceData.Clear();

            // The same settings object is cast twice, so Settings must be a
            // FrequencyScanMeasurementSettings or the paste throws InvalidCastException before any
            // trace is added.
            CopyPaste.PasteTraces(position, ((Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings)Settings).FrequencyRange, ((Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings)Settings).GetFrequencyTable(null));

            // Passing false lets a failed result calculation throw, after the traces have already
            // been replaced.
            ComputeResults(position, false);

            // The UI is refreshed only after results are computed, so it shows both the new traces
            // and their results.
            MeasurementSetup.UpdateUI();
        }

        /// <summary>
        /// Computes results for the position.
        /// </summary>
        /// <param name="position">position to compute</param>
        /// <param name="ignoreException">Flag indicating whether exception should be thrown in cases in which results can not be calculated</param>
        public void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            // Computation is delegated to whichever setup is currently selected, so results depend
            // on that selection.
            MeasurementSetup.MeasurementSetups.Selected.ComputeResults(position, ignoreException);
        }

        /// <summary>
        /// Recalculates results for all measurement positions.
        /// </summary>
        /// <param name="ignoreException">Flag indicating whether exception should be thrown in cases in which results can not be calculated</param>
        public void RecalculateResults(bool ignoreException)
        {
            // Positions are recomputed in order; with ignoreException false, the first failure
            // stops the loop and leaves later positions unchanged.
            foreach (MeasurementPositionData<XYDataSeries> position in MeasurementSetup.MeasurementLogic.MeasurementData.PositionsData)
            {
                ComputeResults(position, ignoreException);
            }
        }
    }
}
