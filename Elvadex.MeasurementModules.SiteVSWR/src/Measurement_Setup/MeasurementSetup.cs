/*
 * Serves as the base for site VSWR setups. Each setup has a display Name, a serialized link to the
 * MeasurementLogic it works on, and hooks for a schema editing panel, settings UI elements and
 * result computation. The public ComputeResults wraps the protected overload and can swallow
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public abstract class MeasurementSetup
    {
        [DataMember]
        public string Name { get; protected set; }

        /// <summary>
        /// This is serialized together with Name, so a stored setup keeps its reference to the
        /// logic.
        /// </summary>
        [DataMember]
        private Measurement_Logic.MeasurementLogic _measurementLogic;
        
        /// <summary>
        /// A null return means the setup offers no schema editing panel.
        /// </summary>
        public virtual UserControl GetSchemaEditingPanel()
        {
            return null;
        }

        public Measurement_Logic.MeasurementLogic MeasurementLogic { get => _measurementLogic; set => _measurementLogic = value; }

        public virtual System.Collections.Generic.List<System.Windows.UIElement> GetSettingsUiElements()
        {
            return new System.Collections.Generic.List<System.Windows.UIElement>();
        }

        /// <summary>
        /// Positions without an active trace are skipped. When ignoreException is true, any
        /// exception from the computation is caught and the trace's three result fields are set to
        /// null, so the trace carries no results for that position. Otherwise the exception reaches
        /// the caller.
        /// </summary>
        public virtual void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            if (position.ActiveTrace == null)
                return;

            if (ignoreException)
            {
                try
                {
                    ComputeResults(position);
                }
                catch
                {
                    position.ActiveTrace.ResultData = null;
                    position.ActiveTrace.ResultsData1 = null;
                    position.ActiveTrace.ResultData2 = null;
                }
            }
            else
            {
                ComputeResults(position);
            }
        }

        protected virtual void ComputeResults(MeasurementPositionData<XYDataSeries> position)
        {
            if (!position.IsReference)
            { 
                var trace = position.ActiveTrace;
            }
        }
    }
}
