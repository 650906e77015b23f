/*
 * Describes a hand-operated probe positioner to the driver framework. The constructor marks it
 * manual, sets its identification fields and adds fixed horizontal and vertical ranges of 0 to 100
 * cm as read-only device parameters. The overrides send no commands to hardware; they only set or
 * read private flags or return constants.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers.ProbePositioner.Manual
{
    [Serializable]
    public class ManualProbePositionerDriver : ProbePositionerDriver
    {
        private bool _isMoving;

        private bool _stop;

        public ManualProbePositionerDriver()
        {
            // Shared upper bound, in centimetres, for both axes.
            int maxLimit = 100;
            Manual = true;
            manufacturer = "Example Instruments Inc.";
            models = new StringParameter(new string[] { "Manual Probe Positioner" });
            version = 1.0F;
            // The parameter set is created for the base ProbePositionerDriver type, not for this
            // subclass.
            _deviceParameters = new DeviceParameters(typeof(ProbePositionerDriver));
            // Both ranges are flagged read-only and only become part of _deviceParameters through
            // the Add calls below.
            _horizontalRange = new DistanceRange("HorizontalRange", null, new DistanceMagnitude(0m, DistanceUnit.cm), new DistanceMagnitude(maxLimit, DistanceUnit.cm)) { IsReadonly = true };
            _verticalRange = new DistanceRange("VerticalRange", null, new DistanceMagnitude(0m, DistanceUnit.cm), new DistanceMagnitude(maxLimit, DistanceUnit.cm)) { IsReadonly = true };
            _deviceParameters.Add(_horizontalRange);
            _deviceParameters.Add(_verticalRange);
        }

        public override void Init()
        {
            // Nothing to do
        }

        protected override void PreInit1()
        {
            // Nothing to do
        }

        protected override void Stop0()
        {
            // Only records the stop request in a flag.
            _stop = true;
        }

        protected override bool IsMoving0()
        {
            return _isMoving;
        }

        protected override int GetOrientation0()
        {
            // Orientation is always reported as 0.
            return 0;
        }
    }
}
