/*
 * Defines the CISPR 16-1-4 setup, which turns each position's intermediate trace data into VSWR
 * results. It passes half the configured diameter and the distance, both in metres, to
 * SiteVSWRComputations. Settings are read through the attached MeasurementLogic, so the logic
 * given to the constructor must be set before any results are computed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class CISPR_16_1_4Setup : MeasurementSetup
    {
        public CISPR_16_1_4Setup(Measurement_Logic.MeasurementLogic logic)
        {
            MeasurementLogic = logic;
            Name = "CISPR 16-1-4";
        }

        public MeasurementSettings MeasurementSettings => MeasurementLogic.MeasurementSettings;

        public override List<UIElement> GetSettingsUiElements()
        {
            return new List<UIElement>();
        }

        public override void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            // A position without an active trace has nothing to compute into, so it is skipped.
            if (position.ActiveTrace == null)
                return;

            // If the computation fails, this clears the trace's DataSeries instead of letting the
            // exception through. The base class clears its three result fields instead.
            if (ignoreException)
            {
                try
                {
                    ComputeResults(position);
                }
                catch
                {
                    position.ActiveTrace.DataSeries = null;
                }
            }
            else
            {
                ComputeResults(position);
            }
        }

        protected override void ComputeResults(MeasurementPositionData<XYDataSeries> position)
        {
            // This is half the diameter in metres. With the default 2 m diameter and 3 m distance,
            // the computation receives 1 and 3, together with the position id.
            var factor = MeasurementSettings.Diameter.Magnitude.GetValue(DistanceUnit.m) / 2;
            var distance = MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m);

            position.ActiveTrace.DataSeries = SiteVSWRComputations.ComputeVSWRResults(position.Id, position.ActiveTrace.IntermediateDataSeries,
                Convert.ToDouble(factor), Convert.ToDouble(distance));
        }
    }
}
