/*
 * Drives a turntable over a device connection. The constructor sets the model list, the address
 * choices and a read-only angle range of -200 to 400 degrees. ConfigureConnection sets up
 * termination for some models and then selects the turntable on the controller. MoveToPosition0
 * sends one move command and then polls the position until the target is reached or the turntable
 * stalls. The _isMoving flag is shared by MoveToPosition0, Stop0 and IsMoving0.
 */
namespace Elvadex.Hardware.Drivers.AntennaTurntable.Maturo
{
    using System;
    using System.Threading;
    using Elvadex.Common;
    using Elvadex.Common.Data;
    using Elvadex.Hardware.Comunication;
    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.Hardware.Visa;

    /// <summary>
    /// Antenna turntable Maturo
    /// </summary>
    /// <seealso cref="AntennaTurntableDriver" />
    [DeviceDriver]
    public class Maturo : AntennaTurntableDriver
    {
        #region Constants and Fields

        /// <summary>
        /// The FC t t identifier
        /// </summary>
        protected const string FCU_TT_ID = "TT3.0-2T/999";

        /// <summary>
        /// The dev identifier set
        /// </summary>
        private string _devIdSet;
        /// <summary>
        /// Set by MoveToPosition0 and cleared when its polling ends or when Stop0 runs. The polling
        /// loop also checks it, so Stop0 during a move ends the loop at its next check.
        /// </summary>
        private bool _isMoving;

        private bool _stop;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="Maturo" /> class.
        /// </summary>
        public Maturo()

        {
            manufacturer = "Maturo GmbH";
            models = new StringParameter(new[] { "MCU", "SCU" });
            this._interface = CreateInterfaceParameter(false, false, false);
            this._address = new StringParameter("7", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 2.1F;

            this._deviceParameters = new DeviceParameters(typeof(AntennaTurntableDriver));
            this._deviceParameters.Add(new AngleRange("AngleRange", null, new Common.Data.AngleMagnitude(-200, AngleUnit.Degree), new Common.Data.AngleMagnitude(400, AngleUnit.Degree)) { IsReadonly = true });
            this._deviceParameters.Add(new IntegerParameter("Speed", 1, 1, 8, new[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            this._deviceParameters.Add(new IntegerParameter("Deviceaddress", 1, 0, 1, 2));
        }

        #endregion

        #region Other

        /// <summary>
        ///   Initializes this instance.
        /// </summary>
        public override void Init()
        {
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Pres the initialize1.
        /// </summary>
        protected override void PreInit1()
        {
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // For the FCU_TT_ID and "NCD" models, a zero termination character is enabled and
            // appended to each command.
            if ((models.ValueAsString == FCU_TT_ID.ToUpper()) ||
                (models.ValueAsString == "NCD"))
            {
                conn.TerminationCharacterEnabledAndAdded = true;
                conn.TerminationCharacter = 0;
            }

            // The turntable is selected during connection setup, so the commands that follow go to
            // it.
            SwitchToTurntableOperation();
        }
        /// <summary>
        /// Switches to turntable operation.
        /// </summary>
        /// <exception cref="System.Exception">Please Enable/Reference the device first.</exception>
        private void SwitchToTurntableOperation()
        {
            string model = this.Models.ValueAsString;

            if ((model == "MCU") ||
                (model == "NCD") ||
                (model == FCU_TT_ID))
            {
                // The Deviceaddress value is put into the select command, so a value of 1 sends
                // "LD 1 DV".
                string smib_static_address = this.DeviceParameters.GetParameterValueString("Deviceaddress");

                this.WriteSafe("LD " + smib_static_address + " DV");
                if (this.Interface.Magnitude.Value == Interfaces.TCPIP)
                {
                    // Over TCPIP the driver waits 800 ms after the select command before sending
                    // anything else.
                    Thread.Sleep(800);
                }
            }

            if (model == FCU_TT_ID)
            {
                // The "S?" reply is read as hex, and bit 0x10 must be set. A reply of "1F" gives
                // 31 & 16 = 16 and passes, while "0F" gives 15 & 16 = 0 and throws.
                if ((Convert.ToInt32("0x" + QueryCommand("S?"), 16) & 16) != 16)
                {
                    throw new Exception("Please Enable/Reference the device first.");
                }
            }
        }

        /// <summary>
        /// Sets the Speed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void SetSpeed(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter parameter)
        {
            string ps = parameter.ValueAsString;
            // The parameter's string value is sent unchanged, so speed 3 becomes "LD 3 SP".
            this.WriteSafe("LD " + ps + " SP");
        }

        /// <summary>
        /// Moves to the position0.
        /// </summary>
        protected override void MoveToPosition0(AngleMagnitude targetPosition)
        {
            // Starting at int.MinValue keeps the first reading from matching lastPosition, so the
            // stall check cannot end the loop on its first pass.
            decimal? actPosValue = int.MinValue;

            decimal? targetPosValue = targetPosition.GetValue(AngleUnit.Degree);

            this.WriteSafe("LD " + targetPosValue.ToDotValueString() + " DG NP GO");
            _isMoving = true;

            decimal? lastPosition = actPosValue;
            do
            {
                Thread.Sleep(800);
                var curPosition = this.ReadPosition0();
                this.FirePositionChanged(curPosition);
                actPosValue = curPosition.GetValue(AngleUnit.Degree);

                // Two equal readings taken 800 ms apart count as a stall, and the loop ends even
                // if the target was not reached. For example, readings of 45 then 45 with a target
                // of 90 end the loop.
                if (actPosValue == lastPosition)
                {
                    break;
                }
                lastPosition = actPosValue;

            } while (!(actPosValue == targetPosValue) && _isMoving);
            // The flag is cleared on every way out of the loop, so IsMoving0 then reports false.
            _isMoving = false;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        protected override void Stop0()
        {
            this.WriteSafe("ST");
            this._isMoving = false;
        }
        /// <summary>
        /// Determines whether this instance is moving.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is moving; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsMoving0()
        {
            return this._isMoving;
        }

        /// <summary>
        /// reads the position.   CP = Read current position
        /// </summary>
        protected override AngleMagnitude ReadPosition0()
        {
            string value;

            value = QueryCommand("CP");
            // If the reply is exactly "E - V\n", the query is sent once more, and the second reply
            // is used whatever it is.
            if (value.Equals("E - V\n"))
            {
                value = QueryCommand("CP");
            }
            // The reply is trimmed before conversion and stamped with local time.
            return new AngleMagnitude(StringToDecimal(value.Trim()), AngleUnit.Degree) { Timestamp = DateTime.Now };
        }
        #endregion
    }
}
