/*
 * Base class for a Paste command whose paste action subclasses define. The command is enabled when
 * CopyPaste's trace clipboard holds at least one trace, or otherwise when its generic clipboard is
 * not null.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Data
{
    public abstract class PasteTracesCommand : RelayCommand
    {
        protected abstract void PasteTraces(object parameter);

        protected PasteTracesCommand() : base()
        {
            this.Name = "Paste";
            this.execute = PasteTraces;
            // Reads CanExecute on each query, so clipboard changes are seen without rebuilding the
            // command.
            this.canExecute = (o) => { return CanExecute; };
        }

        protected virtual bool CanExecute
        {
            get
            {
                List<MeasurementPositionTraceData<XYDataSeries>> traceData = CopyPaste.MeasurementPositionTraceDataClipboard;
                if (traceData != null && traceData.Count > 0)
                {
                    return true;
                }
                return (CopyPaste.GenericClipboard != null);
            }
        }
    }
}
