/*
 * Adds a rotation scan parameter to the shared measurement settings. The parameter is exposed to
 * the base class as a critical range named "AngleRange" and takes part in locking.
 */
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Settings;

[Serializable]
[DataContract]
public class RotationScanMeasurementSettings : MeasurementSettings
{
    [DataMember] private RotationScanParameter _rotationScanParameter;

    /// <summary>
    /// Each read builds a new single-entry dictionary that wraps the current field value.
    /// </summary>
    protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters => 
        new Dictionary<string, IDeviceParameterRange> 
        {{ "AngleRange", _rotationScanParameter } };
    public RotationScanParameter RotationScanParameter { get => _rotationScanParameter; set => _rotationScanParameter = value; }

    public override void SetLock(bool enabled, bool force)
    {
        base.SetLock(enabled, force);
        // Locking always marks the parameter locked, but unlocking clears it only when force is
        // set. A plain unlock therefore leaves it locked.
        if (enabled)
        {
            RotationScanParameter.IsLocked = true;
        }
        else if (force)
        {
            RotationScanParameter.IsLocked = false;
        }
    }
}
