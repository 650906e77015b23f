/*
 * Adds a rotation scan parameter to the frequency scan settings, which is serialized with them,
 * reported as a critical measurement parameter under "AngleRange" and locked along with the base
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Settings
{
    [Serializable]
    [DataContract]
    public class FrequencyRotationScanMeasurementSettings : FrequencyScanMeasurementSettings
    {
        [DataMember] private RotationScanParameter _rotationScan;

        protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters
        {
            get
            {
                Dictionary<string, IDeviceParameterRange> dic = base.CriticalMeasurementParameters;
                // Dictionary.Add throws if the base set already holds an "AngleRange" entry.
                dic.Add("AngleRange", _rotationScan);
                return dic;
            }
        }

        public RotationScanParameter RotationScan
        {
            get { return _rotationScan; }
            private set { _rotationScan = value; }
        }

        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            // In advanced mode the rotation scan stays unlocked whatever was requested, while the
            // base settings still take the requested lock.
            if (IsAdvancedMode)
                enabled = false;

            RotationScan.IsLocked = enabled;
        }
    }
}
