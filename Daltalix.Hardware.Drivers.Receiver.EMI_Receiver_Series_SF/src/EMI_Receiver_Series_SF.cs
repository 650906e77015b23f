/*
 * Drives a receiver over SCPI-style text commands to measure one level at one frequency. The
 * constructor supplies an XML description of the settable parameters and device details. PreInit1
 * then trims that description to the options and model reported by the connected unit. InitDevice
 * resets the instrument and applies the fixed settings once. Each StartMeasurement call sets
 * frequency, attenuation, bandwidth and sweep time, triggers one sweep, reads a single value and
 * sends it out as a data point. The preserveTg flag, set in PreInit1, decides whether the tracking
 * generator parameters survive for the later stages.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System.Xml.XPath;

namespace Daltalix.Hardware.Drivers.Receiver.EMI_Receiver_Series_SF
{
    /// <summary>
    /// EMI_Receiver_Series_SF driver. (SCPI command language)
    /// </summary>
    [Driver]
    [IgnoreDriver]
    public class EMI_Receiver_Series_SF : DeviceDriver
    {
        /// <summary>
        /// Starts false and is only ever set to true, in PreInit1, when an option string containing
        /// "B10" is reported. When it stays false, the two tracking generator parameters are
        /// removed from the description.
        /// </summary>
        bool preserveTg;                // Indicates whether the Tracking Generator is built in.

        /// <summary>
        /// Only fills in the version, display name and device description; no instrument I/O
        /// happens here, so it is safe to construct without a connection.
        /// </summary>
        public EMI_Receiver_Series_SF() : base()
        {
            version = "1.12";
            name = "Rohde&Schwarz EMI Receiver Series SF";

            // Parameter element names here are the exact keys later read with
            // Utils.ReadParameterValue (Input, Preamplifier, Detector, Rbw and so on). Each entry
            // gives allowed values, an optional Min/Max and a default Value. Renaming an element
            // without changing the matching read breaks that setting. DeviceInfo holds read-only
            // data, and PreInit1 overwrites the model and frequency range from the live unit.
            deviceDescription =
@"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true' type ='System.Double'>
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
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>Single</Val>
                                          </Values>
                                          <Value>Single</Value>
                                        </FrequencyMode>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>10MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>10MHz</Val>
                                            <Val>2MHz</Val>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>                                       
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0.001ms</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100ms</Value>
                                        </SweepTime>                                        
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>70dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>
                                            <Val>Auto</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>
                                        <Input>
                                          <Min>1</Min>
                                          <Max>2</Max>
                                          <Values customval ='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>                                            
                                          </Values>
                                          <Value>1</Value>
                                        </Input>
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>
                                            <Val>POS</Val>
                                            <Val>AVER</Val>
                                            <Val>NEG</Val>
                                            <Val>RMS</Val>
                                            <Val>QPE</Val>                                            
                                          </Values>
                                          <Value>AVER</Value>
                                        </Detector>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                        <TrackingGenerator type='System.Boolean'>
                                          <Value>False</Value>
                                        </TrackingGenerator>
                                        <TrackingGeneratorLevel unit='dBm' type='System.Double'>
                                          <Min>-90dBm</Min>
                                          <Max>0dBm</Max>
                                          <Values customval='true'>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </TrackingGeneratorLevel>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESI 7</Val>
                                                <Val>ESIB 7</Val>
                                                <Val>ESI 26</Val>
                                                <Val>ESIB 26</Val>
                                                <Val>ESI 40</Val>
                                                <Val>ESIB 40</Val>
                                           </Values>
                                           <Value>ESI 26</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>1kHz</Min>
                                          <Max>26.5GHz</Max>
                                          <Value>1kHz - 7GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>XX20161115 ESI7</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }//EMI_Receiver_Series_SF

        /// <summary>
        /// Runs with the instrument's identification already parsed into devIDNInfo and adjusts the
        /// description before InitDevice sees it. It queries "*OPT?" and scans every returned
        /// option. It also sets the frequency range from the model text and copies the model name
        /// into the Model parameter.
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Check for tracking generator.
            List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            // OPTIONS
            foreach (string opt in opts)
            {
                // A substring match, so any option text containing "B10" counts. Several matches
                // just set the flag again.
                if (opt.Contains("B10"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            }

            // Remove tracking generator from parameters if not installed.
            if (!preserveTg)
            {
                // Both the level and the on/off parameter are removed together, so the level never
                // appears without the switch. InitDevice reads the level only when the switch
                // reads "True".
                descWrapper.RemoveParameter("TrackingGeneratorLevel");
                descWrapper.RemoveParameter("TrackingGenerator");
            }

            // Adjust Frequency range depending on model number.
            if (devIDNInfo.Model.StartsWith("ESI"))
                if (devIDNInfo.Model.Contains("7"))
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "7GHz");
                else if (devIDNInfo.Model.Contains("26"))
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "26.5GHz");
                else if (devIDNInfo.Model.Contains("40"))
                    Utils.SetFrequencyRange(descWrapper, "20Hz", "40GHz");

            // Set Model
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        } //PreInit1

        /// <summary>
        /// Order matters here. *RST runs first, so the settings written afterwards are not wiped by
        /// the reset. Everything after the unit and format commands is applied only when the
        /// description contains a "SingleFrequency" parameter; otherwise the device is left at its
        /// reset state with only those two settings.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            // The status byte filter value is passed through unchanged.
            SetSTBFilter(172);
            WriteSafe("*RST;*CLS;");
            WriteSafe(":UNIT:POW DBM");
            // ASCII data format makes the "TRACE? SING" reply in StartMeasurement plain text,
            // which Utility.StringToDouble can parse.
            WriteSafe(":FORM:DATA ASC");
            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // Continuous sweeping is turned off, so the "INIT;" sent in StartMeasurement
                // starts exactly one sweep.
                WriteSafe(":INIT:CONT OFF");

                // Set reference oscilator source
                string roscs = Utils.ReadParameterValue(parameters,
                            "ReferenceOscilator", 0, false);
                // When the reader returns the "!N/A!" marker, no reference source command is sent
                // at all. Any value other than "Internal", including "External", selects the
                // external source.
                if (!roscs.Equals("!N/A!"))
                {
                    if (roscs.Equals("Internal"))
                        WriteSafe("ROSC:SOUR INT;");
                    else
                        WriteSafe("ROSC:SOUR EXT;");
                }

                // The value is appended directly to the command. For example, "1" produces
                // ":INP:TYPE INPUT1".
                string inputstr = Utils.ReadParameterValue(parameters,
                    "Input", 0);
                WriteSafe(":INP:TYPE INPUT" + inputstr);

                inputstr = Utils.ReadParameterValue(parameters,
                        "Preamplifier");

                // Comparisons are exact and case-sensitive against "True" and "False", then
                // "Auto". Any other text sends no preamplifier command.
                if (inputstr == Boolean.TrueString)
                    WriteSafe("INP:GAIN:STAT ON");
                else if (inputstr == Boolean.FalseString)
                    WriteSafe("INP:GAIN:STAT OFF");
                else if (inputstr == "Auto")
                    WriteSafe("INP:GAIN:AUTO ON");

                // The detector text is sent unchanged. For example, the default AVER gives
                // "SENSE:DETECTOR:RECEIVER AVER".
                inputstr = Utils.ReadParameterValue(parameters, "Detector");

                WriteSafe("SENSE:DETECTOR:RECEIVER " + inputstr);

                inputstr = Utils.ReadParameterValue(parameters, "TrackingGenerator");

                // The output is switched on and its level set only for "True". For any other value
                // no output command is sent.
                if (inputstr == Boolean.TrueString)
                {
                    inputstr = Utils.ReadParameterValue(parameters,
                        "TrackingGeneratorLevel");

                    WriteSafe("OUTP ON");
                    // The level text from the parameter is appended as returned by the reader.
                    WriteSafe("SOUR:POW " + inputstr);
                }
            }//if                    
        } //InitDevice

        public override void Interrupt()
        {

        } //Interrupt

        /// <summary>
        /// Performs one complete single-frequency measurement per call. It returns without any
        /// device I/O and adds no point when parameters is null or lacks "SingleFrequency". The
        /// sequence is: set frequency, attenuation, RBW and sweep time; extend the SRQ timeout;
        /// clear status; trigger; restore the timeout; read one trace value; add it as a point;
        /// send it.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {

            if (parameters == null)
                return;

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // Frequency
                string inputstr = Utils.ReadParameterValue(parameters,
                    "Start", 0);


                // The Start value is used as the single measurement frequency. Later, the same
                // parameter becomes the x value of the data point.
                WriteSafe("SENSE:FREQUENCY " + inputstr);

                // Attenuator
                inputstr = Utils.ReadParameterValue(parameters,
                        "InputAttenuator", 0);

                // Only the exact text "Auto" enables automatic attenuation. Any other value is
                // sent as a fixed attenuation.
                if (inputstr == "Auto")
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                else
                    WriteSafe("INPUT:ATTENUATION " + inputstr);

                // Rbw
                inputstr = Utils.ReadParameterValue(parameters,
                    "Rbw", 0);

                WriteSafe("SENSE:BAND:RESOLUTION " + inputstr);

                // SweepTime
                inputstr = Utils.ReadParameterValue(parameters,
                    "SweepTime", 0);

                WriteSafe("SENSE:SWEEP:TIME " + inputstr);

                // The timeout is based on the sweep time the instrument reports back, not on the
                // requested text. The double is truncated by the int cast. For example, "0.1"
                // gives 10 + 0 = 10, and "2.5" gives 10 + 2 = 12.
                string sweepTime = QueryCommand("SWE:TIME?").Trim();                
                SetSRQTimeout(10 + (int)Utility.StringToDouble(sweepTime));

                // Clear status bit
                WriteSafe("*CLS");

                //Take the sweep.
                WriteSafe("INIT;");

                // The timeout is raised before "*CLS" and "INIT;" are written and restored to the
                // base value of 10 right after. The longer value therefore applies only around
                // triggering this sweep.
                SetSRQTimeout(10);
                
                // Get trace
                Write("TRACE? SING");
                // The query is sent with Write and the reply is fetched separately with
                // ReadString. A single value is expected, because the whole reply is parsed as one
                // number.
                inputstr = ReadString();
                
                // The reply is converted to a double and passed through Utility.RoundNicely before
                // storing.
                double value = Utility.StringToDouble(inputstr);
                value = Utility.RoundNicely(value);

                // Start is read again with the extra false argument and converted to a double. The
                // point is therefore (start frequency, rounded level).
                double start = Utility.StringToDouble(Utils.ReadParameterValue(parameters,
                        "Start", 0, false));

                // Each call appends one point to the wrapped element. Repeated calls on the same
                // parameters object accumulate points there.
                parameters.AddDataPoint(start, value);
                
                // The whole wrapped element, including the point just added, is handed to
                // MeasurementDataSendAsync.
                MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));                                
            }
        }
    } //EMI_Receiver_Series_SF class
} //EMI_Receiver_Series_SF namespace
