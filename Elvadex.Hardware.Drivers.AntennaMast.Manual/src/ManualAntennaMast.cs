/*
 * Drives an antenna mast with no motor control: each height or polarization change asks the
 * operator via a message box, and Cancel aborts with an exception. When OK is pressed, the driver
 * records the requested value as the current state, so reads return the last confirmed request
 * rather than a measured value. Movement is never reported as ongoing, and stopping does nothing.
 */
using System;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaMast.Manual
{

    [DeviceDriver]
    public class ManualAntennaMast : AntennaMastDriver
    {
        private DistanceMagnitude _currentPosition;
        private Polarization _currentPolarisation = Polarization.Horizontal;

        public ManualAntennaMast()
        {
            // The device parameter and both the horizontal and vertical ranges use these bounds,
            // 100 to 800 cm.
            Int32 min_height = 100;
            Int32 max_height = 800;

            Manual = true;

            manufacturer =  "Example Labs Ltd";             
            models = new StringParameter(new[] {"Manual Mast1", "Manual Mast2"});

            version = 1.0f;

            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));         
            _deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(min_height, DistanceUnit.cm)  ,new DistanceMagnitude(max_height, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(min_height, DistanceUnit.cm), new DistanceMagnitude(max_height, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(min_height, DistanceUnit.cm), new DistanceMagnitude(max_height, DistanceUnit.cm));

            // Speed defaults to 1 with allowed values 1 to 4; nothing in this class reads it.
            _deviceParameters.Add(new IntegerParameter("Speed", 1, new[] { 1, 2, 3, 4}));
        }

        /// <summary>
        /// This class never reads or sets CurrentHeight; reported height comes from
        /// _currentPosition instead.
        /// </summary>
        public decimal? CurrentHeight { get; set; }

        public override void Init()
        {
            // ReadMastHeight0 returns this 90 cm until the operator confirms a height prompt.
            Int32 height = 90;
            _currentPosition = new DistanceMagnitude(height, DistanceUnit.cm);
        }

        protected override void PreInit1()
        { }

        public override void SetPolarization(Polarization parameter)
        {                  
            // Cancel throws before the field is updated, so GetPolarization keeps returning the
            // previous value, Horizontal at first.
            if (ApplicationMessageHandler.ShowMessage(string.Format("Please set {0} polarisation to {1}.", Models.ValueAsString, parameter), "Mast Polarisation", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
            { throw new Exception("Measurement interrupted by user.");}

            _currentPolarisation = parameter;
        }

        public override Polarization GetPolarization()
        {
            return _currentPolarisation;
        }

        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            if (ApplicationMessageHandler.ShowMessage(string.Format("Please set {0} height to {1}.", Models.ValueAsString, targetHeight), "Mast Height", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
            {throw new Exception("Measurement interrupted by user.");}

            // The operator pressing OK counts as the mast having reached targetHeight.
            _currentPosition = targetHeight;
        }

        public override void WaitForMovementFinish()
        {
            // Only pauses for the operator and changes no state; Cancel throws the same
            // interruption exception.
            if (ApplicationMessageHandler.ShowMessage("Please wait for " + Models.ValueAsString + " movement to finish and then press Ok.", "Mast Height", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
            {throw new Exception("Measurement interrupted by user.");}
        }

        protected override void Stop0()
        {  }

        /// <summary>
        /// Never reports movement, because completion is confirmed through the prompts instead.
        /// </summary>
        protected override bool IsMastMoving0()
        {return false;}

        protected override DistanceMagnitude ReadMastHeight0()
        {
            return _currentPosition;  
        }
    }
}
