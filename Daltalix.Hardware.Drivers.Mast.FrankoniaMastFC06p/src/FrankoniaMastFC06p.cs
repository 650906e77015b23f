/*
 * Drives a height mast through text commands sent with WriteSafe and QueryCommand. The constructor
 * publishes an XML description of the settable parameters and their defaults. InitDevice selects
 * the device, calibrates it when it reports a need, sets the height limits and speed, and then
 * moves to the lower limit. StartMeasurement may change the speed and then moves to the HeightScan
 * height through the base MoveMast. moveToHeight sends the position and waits on isMastMoving,
 * which compares two ReadMastHeight readings. Heights are in centimetres on the driver side and in
 * millimetres on the device side.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.FrankoniaMastFC06p
{
    /// <summary>
    /// Every height that crosses the device interface is multiplied or divided by 10 here, turning
    /// centimetres into millimetres and back.
    /// </summary>
    [Driver]
    public class FrankoniaMastFC06p : MastDriver
    {
        public FrankoniaMastFC06p()
        {
            TerminationCharacterEnabled = false;

            version = "1.1";
            name = "Frankonia Mast";
            // The parameter names in this XML must match the strings that InitDevice and
            // StartMeasurement look up: LowerHeight, UpperHeight, Speed and HeightScan. Their
            // defaults are 100 cm, 400 cm, speed 20 and a 10 cm step, and Speed is bounded from 1
            // to 30.
            deviceDescription = @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                            <Val>8</Val>
                                            <Val>9</Val>
                                            <Val>10</Val>
                                            <Val>11</Val>
                                            <Val>12</Val>
                                            <Val>13</Val>
                                            <Val>14</Val>
                                            <Val>15</Val>
                                            <Val>16</Val>
                                            <Val>17</Val>
                                            <Val>18</Val>
                                            <Val>19</Val>
                                            <Val>20</Val>
                                            <Val>21</Val>
                                            <Val>22</Val>
                                            <Val>23</Val>
                                            <Val>24</Val>
                                            <Val>25</Val>
                                            <Val>26</Val>
                                            <Val>27</Val>
                                            <Val>28</Val>
                                            <Val>29</Val>
                                            <Val>30</Val>
                                          </Values>
                                          <Value>1</Value>
                                        </IEC>
                                        <CustomCommand >
                                          <Value></Value>
                                        </CustomCommand>
                                        <LowerHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>100</Val>
                                          </Values>
                                          <Value>100</Value>
                                        </LowerHeight>
                                        <UpperHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>200</Val>
                                            <Val>300</Val>
                                            <Val>400</Val>
                                          </Values>
                                          <Value>400</Value>
                                        </UpperHeight>
                                        <HeightScan unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>5</Val>
                                            <Val>10</Val>
                                            <Val>15</Val>
                                            <Val>20</Val>
                                            <Val>50</Val>
                                            <Val>100</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10</Value>
                                        </HeightScan>
                                        <Speed type='System.Int32'>
                                           <Min> 1 </Min>
                                           <Max> 30 </Max> 
                                           <Values customval='true'>
                                            <Val>1</Val>
                                            <Val>5</Val>
                                            <Val>10</Val>
                                            <Val>15</Val>
                                            <Val>20</Val>
                                            <Val>25</Val>
                                            <Val>30</Val>
                                          </Values>
                                          <Value>20</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Frankonia</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>                                          
                                            <Val>FC06</Val>
                                          </Values> 
                                          <Value>FC06</Value>
                                        </Model>
                                        <Type editable='false'>
                                          <Value>Mast</Value>
                                        </Type>
                                       <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>Checked WM150312</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// The order of steps matters: the limits are set before the speed and the first move, so
        /// the move to the lower height falls within the range just sent.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // The device is selected first so that the calibration and position commands that
            // follow are sent to it.
            WriteSafe("INST:SEL ANT");

            //Start calibration, if necessary
            if (Utility.StringToDouble(QueryCommand("*CAL?")) > 0)
            {
                // Calibration runs only when the *CAL? reply parses to a value above zero. A reply
                // of 0 skips it.
                WriteSafe("*CAL");
            }

            Utility.StringToDouble(QueryCommand("*CAL?"));

            //Read value for lower height and convert from cm to mm
            string lowerStr = Utils.ReadParameterValue(parameters, "LowerHeight");

            // The parameter is in centimetres and the device expects millimetres, so a LowerHeight
            // of 100 becomes 1000.
            double lowerHeight = Utility.StringToDouble(lowerStr) * 10;
            // The converted number replaces the text so that the limit command carries
            // millimetres, for example "POS:LIM:LOW 1000".
            lowerStr = lowerHeight.ToString();

            //Read value for upper height and convert from cm to mm
            string upperStr = Utils.ReadParameterValue(parameters, "UpperHeight");
            // An UpperHeight of 400 cm becomes 4000 mm, which is then sent as "POS:LIM:HIGH 4000".
            double upperHeight = Utility.StringToDouble(upperStr) * 10;
            upperStr = upperHeight.ToString();

            //Read value for speed
            string speed = Utils.ReadParameterValue(parameters, "Speed");

            //Set parameters for mast height within range
            WriteSafe("POS:LIM:LOW " + lowerStr);
            // The Speed text is sent below exactly as read, with no unit conversion, unlike the
            // two heights.
            WriteSafe("POS:LIM:HIGH " + upperStr);

            //Set mast speed
            WriteSafe("POS:VEL " + speed);


            //Move to lower height position
            MoveMast((int)lowerHeight / 10);
        }

        /// <summary>
        /// Null commands leave the device untouched. Otherwise the optional speed is sent before
        /// the move, so the new speed already applies to that move.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            //Check for null value
            if (commands == null)
                return;

            //Check for the speed value and override with eventually available value
            SettingsParameterWrapper speedParam = null;
            // A missing Speed parameter comes back as the "!N/A!" marker. In that case the speed
            // set earlier by InitDevice or a previous call stays in effect.
            string val = Utils.ReadParameterValue(commands, "Speed");

            if (!val.Equals("!N/A!"))
            {
                WriteSafe("POS:VEL " + val);
            }

            //Move to the given height position
            speedParam = commands.GetParameter("HeightScan");
            // The single variable holds HeightScan first and NoWait afterwards. Without a
            // HeightScan parameter, no move is made at all.
            if (speedParam != null)
            {
                // The target is in centimetres, the same unit that moveToHeight multiplies by 10.
                int targetHeight = (int)speedParam.ConvertedValue;
                speedParam = commands.GetParameter("NoWait");
                // Only the exact text "True" enables the no-wait move, because the comparison
                // against bool.TrueString is ordinal and case-sensitive. "true" therefore waits.
                if (speedParam != null && speedParam.Value.Equals(bool.TrueString))
                {
                    MoveMast(targetHeight, true);
                }
                else
                {
                    MoveMast(targetHeight);
                }

            }
        }

        /// <summary>
        /// The method always pauses for 2 seconds after sending the position, even when
        /// nowaitforstop is true. It then blocks until two successive readings match, with no time
        /// limit.
        /// </summary>
        protected override void moveToHeight(int targetHeight, bool nowaitforstop = false)
        {
            // A target of 150 cm becomes "1500" mm.
            string height = Utility.DoubleToString(targetHeight * 10);

            //Start moving mast
            WriteSafe("POS " + height);

            //Wait for 2 sec before asking device if still on move
            System.Threading.Thread.Sleep(2000);

            //Wait until mast stops on its way from one to other height position
            if (!nowaitforstop)
                while (isMastMoving())
                {

                }
        }

        /// <summary>
        /// Movement is detected by comparing two readings taken 500 ms apart, so each call takes at
        /// least half a second plus two query round trips.
        /// </summary>
        protected override bool isMastMoving()
        {
            double height1 = this.ReadMastHeight();
            System.Threading.Thread.Sleep(500);
            double height2 = this.ReadMastHeight();

            // The readings are whole centimetres, so a change that stays within the same
            // centimetre counts as stopped. For example, 1503 mm and 1508 mm both read 150.
            if (height1 == height2)
                return false;
            else
                return true;
        }

        protected override int ReadMastHeight()
        {
            // The POS? reply is in millimetres. Dividing by 10 and casting to int truncates toward
            // zero, so a reply of 1237 gives 123 cm.
            int targetHeight = (int)(Utility.StringToDouble(QueryCommand("POS?")) / 10);

            return targetHeight;
        }

        public override void Interrupt()
        {
            // Sends the device's abort command. Any tracking of the mast state is left to the
            // caller.
            WriteSafe("ABOR");
        }
    }
}
