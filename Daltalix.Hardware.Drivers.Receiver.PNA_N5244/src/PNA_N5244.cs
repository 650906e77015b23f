/*
 * Drives a segmented-sweep network analyzer through SCPI text commands for the device framework.
 * The constructor publishes an XML description of the settings and their defaults, and PreInit1
 * presets the instrument and writes the reported model into that description. InitDevice builds
 * one sweep segment for each Start/Stop/FrequencyStep entry and stores the instrument's total
 * sweep time. StartMeasurement triggers one sweep, reads the result as a binary block of 32-bit
 * floats, pairs each value with a frequency by walking the same segments again, and sends the data
 * out. InitDevice must therefore run before StartMeasurement, since both rely on the segment
 * layout and on totsweeptime.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;

using System.Collections.Generic;
using System.Globalization;

namespace Daltalix.Hardware.Drivers.Receiver.PNA_N5244
{
    [Driver]
    public class PNA_N5244 : DeviceDriver
    {
        /// <summary>
        /// Total sweep time reported by the instrument after the segments are set up in InitDevice;
        /// StartMeasurement uses it to size the SRQ wait for one sweep.
        /// </summary>
        private double totsweeptime;
        int sweeptimefromnwa = 60;
        public PNA_N5244()
            : base()
        {
            TerminationCharacterEnabled = false;

            this.version = "0.9";
            this.name = "Keysight Technologies PNA N5244";


            // Settings schema with allowed values, defaults and limits. Each S-Parameter value is
            // a parameter name and a display format separated by one space, and InitDevice splits
            // it at that space.
            deviceDescription =
            @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>                                            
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
                                            <Val>TCPIP0::192:168:10:55::inst0::INSTR</Val>
                                          </Values>
                                          <Value>20</Value>
                                        </IEC>
                                        <CustomCommand>
                                          <Value></Value>
                                        </CustomCommand>
                                        <FrequencyMode editable='false'>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <Calibrate>
                                          <Values>
                                            <Val>Yes</Val>
                                            <Val>No</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>Auto</Value>
                                        </Calibrate>
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11 SWR</Val>
                                            <Val>S21 MLOG</Val>
                                            <Val>S21 PHAS</Val>
                                            <Val>S22 SWR</Val>
                                            <Val>S12 MLOG</Val>
                                            <Val>S12 PHAS</Val>
                                          </Values>
                                          <Value>S21 MLOG</Value>
                                        </S-Parameter>
                                        <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-60dBm</Min>
                                          <Max>13dBm</Max>
                                          <Values customval='true'>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                                                              
                                        <IFBW unit='MHz' type ='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>15MHz</Max>
                                          <Values customval='true'>
                                            <Val>1kHz</Val>
                                            <Val>10Hz</Val>                                            
                                            <Val>100Hz</Val>
                                            <Val>1kHz</Val>
                                            <Val>15MHz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100Hz</Value>
                                        </IFBW>
                                        <DwellTime unit='ms' type='System.Double'>
                                          <Min>0ms</Min>
                                          <Max>10s</Max>
                                          <Values customval='true'>
                                            <Val>5s</Val>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0ms</Value>
                                        </DwellTime>                                        
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Keysight Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>                                            
                                            <Val>N5244B</Val>
                                          </Values>
                                          <Value>N5244B</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>10MHz</Min>
                                          <Max>50GHz</Max>
                                          <Value>10MHz - 50GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                           <Value>TS20230117 N5244B</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";



        }

        /// <summary>
        /// Presets the instrument and queries its options, then fills the description from the
        /// identity data before initialisation.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            this.EnableSRQ();
            this.WriteSafe(":SYST:PRES");
            var opts = HardwareWorker.ParseOPTString(this.QueryCommand("*OPT?"));

            string modelstr = devIDNInfo.Model;

            // Only this one model string has its frequency limits read back from the instrument;
            // for any other model the fixed range in the description stays unchanged.
            if (modelstr == "E5080B")
            {
                // instrument specific settings
                string fStartMHzStr = this.QueryCommand("SENS:FREQ:START? MIN").Trim();
                int fStartMHz = (int)(this.StringToDouble(fStartMHzStr) / 1e3);
                string fStopGHzStr = this.QueryCommand("SENS:FREQ:STOP? MAX").Trim();
                int fStopGHz = (int)(this.StringToDouble(fStopGHzStr) / 1e9);
                Utils.SetFrequencyRange(descWrapper, string.Format("{0}kHz", fStartMHz), string.Format("{0}GHz", fStopGHz));

            }

            // The Model entry takes the identity string as reported, even if it is not among the
            // listed values.
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;

           
        }

        /// <summary>
        /// Presets the instrument and sets the measured parameter, data format and sweep mode. It
        /// then replaces all segments with one per frequency range and reads back the resulting
        /// sweep time.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            this.EnableSRQ();
            this.WriteSafe("SYST:PRES");

            #region parameters
            string sParamStr = Utils.ReadParameterValue(parameters, "S-Parameter");

            // For example, "S21 MLOG" gives "S21" and "MLOG". A value with no space makes IndexOf
            // return -1, so Substring throws ArgumentOutOfRangeException.
            int spaceidx = sParamStr.IndexOf(' ', 0);
            string sparam = sParamStr.Substring(0, spaceidx).Trim();
            string sformat = sParamStr.Substring(spaceidx + 1).Trim();

            this.Write("CALC:MEAS:PAR \"" + sparam + "\"");
            this.Write("CALC:MEAS:FORM " + sformat);
            #endregion
            this.Write("SENS:SWE:GEN STEP");
            // With continuous triggering off, a sweep runs only when StartMeasurement sends INIT.
            this.Write("INIT:CONT OFF");
            // Byte order is swapped and 32-bit real format is chosen so each reading is 4 bytes
            // that StartMeasurement decodes directly with BitConverter.ToSingle.
            this.Write("FORM:BORD SWAP");
            this.Write("FORM REAL,32");
            if (devIDNInfo.Model == "N5244B")
            {
                this.Write("SENS:BWID:TRAC OFF");
            }
            // Old segments are cleared first so the new ones can be numbered from 1 without
            // clashing with leftovers.
            this.Write("SENS:SEGM:DEL:ALL");
            // Per-segment bandwidth, power and dwell control are switched on; without them the
            // per-segment values written below would not take effect.
            this.Write("SENS:SEGM:BWID:CONT ON");
            this.Write("SENS:SEGM:POW:CONT ON");
            this.Write("SENS:SEGM:SWE:DWEL:CONT ON");

            // The three lists are indexed in parallel, so Stop and FrequencyStep need at least as
            // many entries as Start.
            List<double> startFreqList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepFreqList = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            // Segment numbers in the commands start at 1, while list indexes start at 0.
            for (int i = 1; i <= startFreqList.Count; i++)
            {
                int idx = i - 1;
                double startFreqMHz = startFreqList[idx];
                double stopFreqMHz = stopFreqList[idx];
                double stepFreqMHz = stepFreqList[idx];

                // IFBW, dwell time and power are read separately for each segment index. The IFBW
                // number is multiplied by 1e6 before it is sent.
                double ifbwHz = this.StringToDouble(Utils.ReadParameterValue(parameters, "IFBW", idx, false, 1d)) * 1e6;
                double dwellMs = this.StringToDouble(Utils.ReadParameterValue(parameters, "DwellTime", idx, false, 1d));
                double powerLevelDBm = this.StringToDouble(Utils.ReadParameterValue(parameters, "PowerLevel", idx, false, 1d));
                if (idx > 0)
                {
                    // Every segment after the first starts one step above its listed start. When
                    // that start equals the previous segment's stop, the shared frequency is
                    // measured only once, and StartMeasurement applies the same shift.
                    startFreqMHz += stepFreqMHz;
                }
                // Counts the whole steps up to the stop, plus 1 because both ends are measured; the
                // small margin absorbs float error. For example, 100-200 and 100-205 at step 10 both
                // give 11 points, the same count the readback loop in StartMeasurement consumes.
                int nPoints = (int)((stopFreqMHz - startFreqMHz) / stepFreqMHz + 1e-6) + 1;


                this.Write("SENS:SEGM" + i + ":ADD");
                this.Write("SENS:SEGM" + i + ":FREQ:START " + DeviceDriver.DoubleToString(startFreqMHz) + "MHZ");
                // The stop sent is snapped to the last whole step. For example, 100-205 at step 10
                // sends a stop of 200 with 11 points.
                this.Write("SENS:SEGM" + i + ":FREQ:STOP " + DeviceDriver.DoubleToString(startFreqMHz + (nPoints - 1) * stepFreqMHz) + "MHZ");
                this.Write("SENS:SEGM" + i + ":SWE:POIN " + nPoints);
                this.Write("SENS:SEGM" + i + ":BWID " + DeviceDriver.DoubleToString(ifbwHz));
                this.Write("SENS:SEGM" + i + ":POW " + DeviceDriver.DoubleToString(powerLevelDBm));
                this.Write("SENS:SEGM" + i + ":SWE:DWEL " + DeviceDriver.DoubleToString(dwellMs));
                this.Write("SENS:SEGM" + i + " ON");
            }
            // The sweep type is switched to segment only after all segments exist, so the
            // instrument sweeps the full new list.
            this.WriteSafe("SENS:SWE:TYPE SEGMENT");
            // The total sweep time is queried after switching to segment mode so that it covers
            // every segment just defined.
            string swt = this.QueryCommand("SENS:SEGM:SWE:TIME:TOT?");
            totsweeptime = this.StringToDouble(swt);
        }

        /// <summary>
        /// Runs one sweep and reads back the formatted trace. It maps the readings onto the
        /// frequencies implied by the parameters and sends the filled description as measurement
        /// data.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            // The SRQ wait is the total sweep time rounded up plus 5; for example, 12.3 gives 18.
            // It is set back to 10 once the sweep has completed.
            this.SetSRQTimeout(5 + (int)System.Math.Ceiling(totsweeptime));
            this.WriteSafe("INIT");
            this.SetSRQTimeout(10);

            this.Write("DISP:MEAS:Y:AUTO");

            // The reply is an IEEE 488.2 definite-length block: '#', one digit giving how many
            // length digits follow, the byte count, then the data.
            this.Write("CALC:MEAS:DATA:FDATA?");

            // The first byte read is the '#' marker and is discarded. The second byte is the digit
            // count.
            byte[] fdata = this.Read(1);
            fdata = this.Read(1);

            System.Text.ASCIIEncoding ASCII = new System.Text.ASCIIEncoding();
            Int32 leng = Int32.Parse(ASCII.GetString(fdata));
            // For example, a digit count of 4 followed by "1604" means 1604 data bytes, which is
            // 401 floats.
            fdata = this.Read(leng);
            int measlength = Int32.Parse(ASCII.GetString(fdata));
            int npoints = Int32.Parse(ASCII.GetString(fdata), CultureInfo.InvariantCulture) / 4;
            fdata = this.Read(measlength);
            float[] measdata = new float[npoints];

            for (int i = 0; i < npoints; i++)
            {
                measdata[i] = BitConverter.ToSingle(fdata, i * 4);
            }
            // Consumes the single byte that follows the data block so it does not stay in the
            // input.
            this.Read(1);

            List<double> startFreqList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepFreqList = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            // Runs across all segments, because the instrument returns one flat array with the
            // segments in order.
            int pointcounter = 0;

            for (int totpt = 0; totpt < startFreqList.Count; totpt++)
            {
                double startFreqMHz = startFreqList[totpt];
                double stopFreqMHz = stopFreqList[totpt];
                double stepFreqMHz = stepFreqList[totpt];
                double lp = startFreqMHz;
                // Repeats the start shift from InitDevice so the frequencies line up with the
                // measured points.
                if (totpt > 0)
                {
                    lp = lp + stepFreqMHz;
                }
                while (lp <= (stopFreqMHz))
                {
                    double freqGHz = lp;
                    // pointcounter must stay below npoints, which holds while this walk yields the
                    // same point count per segment as InitDevice configured.
                    double powerDBm = measdata[pointcounter++];
                    parameters.AddDataPoint(freqGHz, powerDBm);
                    // Exact equality is not reliable after repeated float addition, so a stop
                    // within 1e-6 ends the segment after its last point is added.
                    if (Math.Abs(lp - stopFreqMHz) < 0.000001)
                        break;
                    lp = lp + stepFreqMHz;
                    // Rounding to 6 digits after each step keeps float drift from piling up and
                    // shifting later frequencies or the stop test.
                    lp = Utility.RoundNicely(lp, 6);
                }

            }

            // The data points were added to the wrapped description, so the event carries the
            // whole element with the new points.
            MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
        }

        public override void Interrupt()
        {
        }
        /// <summary>
        /// Chooses the unit from the S-Parameter prefix: S11 and S22 give an empty unit, S21 and
        /// S12 give "dB", and any other value keeps "dBm".
        /// </summary>
        string GetMeasurementDataUnit(DeviceDescriptionWrapper parameters)
        {
            string unit = "dBm";

            string sParam = Utils.ReadParameterValue(parameters, "S-Parameter");
            if (sParam.StartsWith("S11") || sParam.StartsWith("S22"))
            {
                unit = "";
            }
            else if (sParam.StartsWith("S21") || sParam.StartsWith("S12"))
            {
                unit = "dB";
            }
            return unit;
        }



    }
}
