/*
 * Base class for a Copy command. Subclasses supply the traces and their position, and running the
 * command passes both to CopyPaste.CopyTraces. The command is enabled only while GetTracesToCopy
 * returns a non-empty list.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using System.Collections.Generic;
using System.Linq;

namespace Elvadex.MeasurementLogic.Data
{
    public abstract class CopyTracesCommand : RelayCommand
    {
        public abstract List<MeasurementPositionTraceData<XYDataSeries>> GetTracesToCopy();
        public abstract MeasurementPositionData<XYDataSeries> GetTracesPosition();

        protected CopyTracesCommand() : base()
        {
            this.Name = "Copy";
            this.execute = CopyTraces;
            // The lambda ignores its argument and reads CanExecute on every query, so an override
            // of CanExecute takes effect.
            this.canExecute = (o) => { return CanExecute; };
        }

        protected virtual bool CanExecute
        {
            get
            {
                List<MeasurementPositionTraceData<XYDataSeries>> tracesToCopy = GetTracesToCopy();
                if(tracesToCopy != null && tracesToCopy.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        protected virtual void CopyTraces(object parameter)
        {
            // GetTracesToCopy is called again here, so the traces copied are the ones current when
            // the command runs.
            CopyPaste.CopyTraces(GetTracesPosition(), GetTracesToCopy().ToArray());
        }
    }
}
