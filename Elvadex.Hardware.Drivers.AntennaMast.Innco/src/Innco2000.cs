/*
 * Drives an antenna mast over a text command protocol, with heights handled in centimetres. The
 * constructor fixes the selectable address and speed values and a 100 to 400 cm range, and
 * ReadDeviceParameters can later overwrite that range with limits the device reports. Moves and
 * polarization changes block the calling thread and poll the device until it reports the requested
 * state. The _isMoving flag is raised and cleared only by MoveToHeight0 and Stop0.
 */
using System;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using System.Threading;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Text;


// ReSharper disable InconsistentNaming

namespace Elvadex.Hardware.Drivers.AntennaMast.Innco

{
    /// <summary>
    /// Manufacturer: Innco GmbH
    /// Model(s): CO2000
    /// </summary>
    [DeviceDriver()]
    public class Innco2000 : AntennaMastDriver    {
        /// <summary>
        /// Set only while MoveToHeight0 runs, so it tracks this driver's own move, not the device's
        /// motion.
        /// </summary>
        private bool _isMoving = false;

        public Innco2000()
        {
            const int lowRange = 100; // cm
            const int highRange = 400;

            manufacturer = "Innco GmbH";
            models = new StringParameter(new[] { "CO2000" });
           
            _interface = CreateInterfaceParameter(false, false, false);
            // Default address "7", chosen from the values 1 to 10.
            _address = new StringParameter("7", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            
            
            version = NOT_TESTED_VERSION1;

            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null,
                new DistanceMagnitude(lowRange, DistanceUnit.cm), new DistanceMagnitude(highRange, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(lowRange, DistanceUnit.cm), new DistanceMagnitude(highRange, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(lowRange, DistanceUnit.cm), new DistanceMagnitude(highRange, DistanceUnit.cm));
            // Speed defaults to 1, with the choices 1 to 8.
            _deviceParameters.Add(new IntegerParameter("Speed", 1, new[] { 1, 2, 3, 4, 5, 6, 7, 8 }));

            IsPolarizationSupported = true;
        }

        public override void Init()
        {
            WriteSafe("LD 0 DV");
        }
        
        public override void ReadDeviceParameters()
        {
            try
            {
                // Both limits are read before any range changes, so a failed query leaves every
                // range as it was.
                string upperLimit = QueryCommand("UL");
                string lowerLimit = QueryCommand("LL");

                // One device limit pair serves both axes.
                HorizontalRange.Min.Value = StringToDecimal(lowerLimit);
                HorizontalRange.Min.Unit = DistanceUnit.cm;
                HorizontalRange.Max.Value = StringToDecimal(upperLimit);
                HorizontalRange.Max.Unit = DistanceUnit.cm;

                VerticalRange.Min.Value = StringToDecimal(lowerLimit);
                VerticalRange.Min.Unit = DistanceUnit.cm;
                VerticalRange.Max.Value = StringToDecimal(upperLimit);
                VerticalRange.Max.Unit = DistanceUnit.cm;
            }
            catch
            {
                // Errors from querying or parsing are only logged, so a parse failure partway
                // through leaves the earlier ranges updated and the later ones unchanged.
                Console.Error.WriteLine("Unable to read mast parameters.");
                return;
            }
        }

        public override void SetSpeed(IDeviceParameter parameter)
        {
            // The value text is sent verbatim, so speed 3 gives "LD 3 SP".
            WriteSafe("LD " + parameter.ValueAsString + " SP");
        }

        public override void SetPolarization(Polarization parameter)
        {
            if (parameter == Polarization.Horizontal)
            {
                WriteSafe("PH");
            }
            else if (parameter == Polarization.Vertical)
            {
                WriteSafe("PV"); 
            }

            // Need to wait until polarization has been changed
            do
            {
                // Blocks the caller, rechecking once per second until the device reports the
                // requested polarization.
                Thread.Sleep(1000);

                
            } while (GetPolarization() != parameter);


        }

        public override Polarization GetPolarization()
        {
            // The reply is trimmed, so "1\r\n" maps to Vertical; any text other than "0" or "1"
            // gives NA.
            string resultString = QueryCommand("P?").Trim();
            
            if (resultString == "0")
            {
                return Polarization.Horizontal;
            }
            else if (resultString =="1")
            {
                return Polarization.Vertical;
            }
            return Polarization.NA;
        }

        /// <summary>
        /// Moves the mast to the target, polling height every 1.5 s and firing HeightChanged on
        /// each read. The loop ends when the last read equals the target in centimetres, or when
        /// three reads in a row match again after the one resend.
        /// </summary>
        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            const int invalidHeight = int.MinValue;
            decimal? targetHeightDecimal = targetHeight.GetValue(DistanceUnit.cm);
            // For a 250 cm target this sends "LD 250 CM NP BU GO".
            WriteSafe("LD " + targetHeightDecimal.ToDotValueString() + " CM NP BU GO");
            _isMoving = true;

            // Sentinels that no real reading matches, so the first two reads cannot look like a
            // stall.
            decimal? lastLastPos = invalidHeight;
            decimal? lastPos = invalidHeight;
            bool resent = false;

            do
            {
                Thread.Sleep(1500);

                DistanceMagnitude currPos = ReadMastHeight0();
                FireHeightChanged(currPos);
                decimal? currPosDecimal = currPos.GetValue(DistanceUnit.cm);
                if (lastPos == currPosDecimal)
                {
                    if (lastLastPos == currPosDecimal)
                    {
                        // A second stall, after the resend, ends the move.
                        if (resent)
                            break;
                        // The position has not changed for three reads, send the move command again
                        WriteSafe("LD " + targetHeightDecimal.ToDotValueString() + " CM NP BU GO");
                        Thread.Sleep(1500);
                        // Polling goes on, and three fresh reads are needed before the next stall.
                        resent = true;
                        // Storing the sentinel as the last position restarts stall counting: reads
                        // of 180, 180, 180 trigger the resend, and after it three more equal
                        // reads, such as 200, 200, 200, are needed to end the loop.
                        currPosDecimal = invalidHeight;
                    }
                }
                lastLastPos = lastPos;
                lastPos = currPosDecimal;

            } while (lastPos != targetHeightDecimal);

            // Reached both on arrival and on the break after a second stall, so the flag is
            // cleared either way.
            _isMoving = false;
        }

        protected override void Stop0()
        {
            WriteSafe("ST");
            // The MoveToHeight0 loop does not read this flag, so a running move keeps polling
            // until it arrives or stalls.
            _isMoving = false;
        }

        protected override bool IsMastMoving0()
        {
            return _isMoving;
        }

        protected override DistanceMagnitude ReadMastHeight0()
        {
            WriteSafe("CP"); 
            // Up to 1024 bytes of the reply are taken as the height text.
            byte[] readBuffer = Read(1024);
            var decoder = new ASCIIEncoding();
            // Appending the unit lets DistanceMagnitude parse a reply such as "250\r\n" as
            // "250cm".
            return new DistanceMagnitude(decoder.GetString(readBuffer).Trim() + "cm");
        }
    }
}
