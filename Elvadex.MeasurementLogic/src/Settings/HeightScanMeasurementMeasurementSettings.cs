/*
 * Extends the frequency scan settings with an antenna height scan range. The height scan joins the
 * inherited frequency range in the critical parameters under "DistanceRange". SetLock runs the
 * base lock first and then locks or unlocks the height scan, which stays unlocked in advanced
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Settings
{
    /// <summary>
    /// These are additional settings used in
    /// height scan measurement.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HeightScanMeasurementMeasurementSettings : FrequencyScanMeasurementSettings
    {
        [DataMember]
        private HeightScan _heightScan = null;

        protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters
        {
            get
            {
                // The base builds a fresh dictionary on each read, so this Add does not pile up
                // entries; it would throw only if the key were already present.
                var parameters = base.CriticalMeasurementParameters;
                parameters.Add("DistanceRange", _heightScan);

                return parameters;
            }
        }

        /// <summary>
        /// A new settings object scans the receive antenna from 1 m to 4 m in 10 cm steps.
        /// </summary>
        public HeightScanMeasurementMeasurementSettings()
        {
            HeightScan = new HeightScan(new Elvadex.Common.Data.DistanceMagnitude("1m"), new Elvadex.Common.Data.DistanceMagnitude("4m"), new Elvadex.Common.Data.DistanceMagnitude("10cm"), HeightScanType.Discrete);
        }

        public HeightScan HeightScan {
            get => _heightScan;
            protected set => _heightScan = value;
        }

        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            if (IsAdvancedMode)
            {
                enabled = false;
            }

            // Unlike the frequency range, the height scan unlocks on a plain unlock without force
            // and stays unlocked in advanced mode.
            HeightScan.IsLocked = enabled;
        }
    }
}
