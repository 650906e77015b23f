/*
 * Pastes copied traces into a measurement position and recomputes its results. Paste uses the
 * logic's frequency range and frequency table, then calls ComputeResults and refreshes the UI.
 * ComputeResults and RecalculateResults both pass the work to the currently selected measurement
 * setup.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.NSA_SAC
{
    public class DataHandler : DataHandlerAdapter, IPasteTrace
    {
        private readonly NSA_SACImpl MeasurementModule;

        public DataHandler(NSA_SACImpl measurementModule) : base(measurementModule.Instruments)
        {
            MeasurementModule = measurementModule;
        }

        /// <summary>
        /// Read again on every access, so Paste uses the settings current at the time of the call.
        /// </summary>
        private MeasurementSettings FrequencyTables => MeasurementModule.MeasurementLogic.MeasurementSettings;

        public void Paste(MeasurementPositionData<XYDataSeries> position)
        {
            CopyPaste.PasteTraces(position, FrequencyTables.FrequencyRange, FrequencyTables.GetFrequencyTable(null));

            // Paste passes false here, so errors raised while computing results are not
            // suppressed.
            ComputeResults(position, false);

            MeasurementModule.UpdateUI();
        }

        public void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            // ignoreException is passed on unchanged to the selected setup, which decides what to
            // do with errors.
            MeasurementModule.MeasurementSetups.Selected.ComputeResults(position, ignoreException);
        }

        public void RecalculateResults(bool ignoreException)
        {
            // Assumes the module is an NSA_SACImpl; any other module type makes this cast throw.
            foreach (var position in ((NSA_SACImpl)MeasurementModule).MeasurementLogic.MeasurementData.PositionsData)
            {
                ComputeResults(position, ignoreException);
            }
        }
    }
}
