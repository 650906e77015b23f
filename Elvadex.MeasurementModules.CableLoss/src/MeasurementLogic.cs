/*
 * Runs a cable-loss frequency scan by building its measurement data and delegating result
 * computation. The data holds two positions. The first is a reference position flagged true. The
 * second is named after the selected device under test's result name and flagged false. Starting a
 * measurement saves a session backup, stamps the engineer and date, then hands over to the base
 * scan. Finishing saves another backup. Both paths and result computation go through
 * MeasurementImpl, so it must be assigned first.
 */
using System.Runtime.Serialization;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.CableLoss
{
    [System.Serializable]
    [DataContract]
    public class MeasurementLogic : FrequencyScanLogic<MeasurementSettings>
    {
        private CableLossImpl _measurementImpl;

        public MeasurementLogic(MeasurementSettings measurementSettings) : base(measurementSettings)
        {
            // ResetMeasurement reads MeasurementSettings.DevicesUnderTest.Selected, so a device
            // must be selected when this object is constructed.
            ResetMeasurement();
        }

        public override void ResetMeasurement()
        {
            // Replaces all earlier data, so the reference position is index 0 and the device
            // position is index 1.
            MeasurementData = new MeasurementData<XYDataSeries>();

            MeasurementData.PositionsData.Add(
                new MeasurementPositionData<XYDataSeries>("Reference", true));

            MeasurementData.PositionsData.Add(
                new MeasurementPositionData<XYDataSeries>(
                    MeasurementSettings.DevicesUnderTest.Selected.ResultName,
                    false));
        }

        public CableLossImpl MeasurementImpl
        {
            get
            {
                return _measurementImpl;
            }
            set
            {
                _measurementImpl = value;
            }
        }

        protected override void OnMeasurementFinished()
        {
            // A failed backup after finishing is reported to the user instead of thrown, so the
            // finished measurement stays.
            try
            {
                _measurementImpl.ApplicationSession.SaveBackup();
            }
            catch (System.Exception exc)
            {
                ApplicationMessageHandler.ShowError(exc);
            }
        }

        public override void StartMeasurement()
        {
            // An exception here propagates before base.StartMeasurement runs, so the scan never
            // starts without a backup.
            _measurementImpl.ApplicationSession.SaveBackup();

            _measurementImpl.MeasurementInfo.UpdateEngineerAndDate();

            base.StartMeasurement();
        }

        protected override void StartMeasurement0()
        {
            CheckMeasurementSettings();

            base.StartMeasurement0();
        }

        private void CheckMeasurementSettings()
        {
        }

        protected override void ComputeResults0()
        {
            var dataHandler = new DataHandler(this.MeasurementImpl);
            // A new handler is built on each call and computes results for the current position
            // only.
            dataHandler.ComputeResults(this.MeasurementData.CurrentPosition);
        }
    } // end class MeasurementLogic
} // end namespace Elvadex.MeasurementModules.CableLoss
