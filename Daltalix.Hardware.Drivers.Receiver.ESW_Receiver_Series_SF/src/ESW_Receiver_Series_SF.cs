/*
 * A driver for a family of EMC receivers that measures the signal level at one frequency over a
 * message-based link. The constructor publishes an XML device description that lists each setting
 * with its allowed values and default. PreInit1 then narrows the frequency range to the model the
 * instrument reports. InitDevice resets the instrument and applies the fixed setup: reference
 * oscillator, RF input, preamplifier and detector. StartMeasurement then tunes, sets attenuation,
 * bandwidth and sweep time, runs one measurement and reads back a single level. The detector
 * chosen in InitDevice is kept in a field that StartMeasurement reads, so InitDevice must run
 * first.
 */
using System;
using System.Linq;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.Receiver.ESW_Receiver_Series_SF
{
    [DriverAttribute]
    [IgnoreDriverAttribute]
    public class ESW_Receiver_Series_SF : DeviceDriver
    {
        public ESW_Receiver_Series_SF()
        {
            // Version and display name are stored in base-class fields alongside the description
            // below.
            version = "1.1";
            name = "Rohde&Schwarz ESW Receiver Series SF";
            // The description holds one element per setting: Values lists the offered choices,
            // Value is the default, and Min/Max give bounds where present. Text values such as
            // "10kHz" or "Auto" are later read back by Utils.ReadParameterValue and sent to the
            // instrument. "ParameterFile" is offered as an entry for Rbw, SweepTime and
            // InputAttenuator. The DeviceInfo block supplies the defaults for model and frequency
            // range, which PreInit1 may overwrite.
            deviceDescription = @"<Devicedescription>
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
                                        <FrequencyMode editable='false'>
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
                                            <Val>120kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>9kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>2s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>100ms</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50ms</Value>
                                        </SweepTime>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>10dB</Min>
                                          <Max>75dB</Max>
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
                                        <Input1Coupling customval ='false'>
                                          <Values customval ='false'>
                                            <Val>AC</Val>
                                            <Val>DC</Val>                                            
                                          </Values>
                                          <Value>AC</Value>
                                        </Input1Coupling>
                                        <Detector>
                                          <Values>
                                            <Val>AVER</Val>
                                            <Val>CAV</Val>
                                            <Val>CRMS</Val>
                                            <Val>NEG</Val>
                                            <Val>POS</Val>
                                            <Val>QPE</Val>
                                            <Val>RMS</Val>
                                          </Values>
                                          <Value>AVER</Value>
                                        </Detector>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>
                                            <Val>E10</Val>
                                            <Val>E100</Val>
                                            <Val>EAUTo</Val>
                                            <Val>SYNC</Val>
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                        <Preamplifier customval='false'>
                                          <Values>
                                            <Val>OFF</Val>
                                            <Val>PREAMP</Val>
                                            <Val>LNA</Val>
                                          </Values>
                                          <Value>OFF</Value>
                                        </Preamplifier>
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Rohde&amp;Schwarz</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>ESW-8</Val>
                                                <Val>ESW-26</Val>
                                                <Val>ESW-44</Val>
                                           </Values>
                                           <Value>ESW-8</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>2Hz</Min>
                                          <Max>8GHz</Max>
                                          <Value>20Hz - 8GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>QA20160831 ESW8</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }

        /// <summary>
        /// Detector keyword read in InitDevice and used by StartMeasurement to decide whether a
        /// resolution bandwidth is sent. It stays null until InitDevice has taken the
        /// SingleFrequency branch.
        /// </summary>
        string detector;

        /// <summary>
        /// Fits the description to the connected unit before initialisation, using the model string
        /// from the identification reply. A model that does not start with "ESW", or matches none
        /// of the tests, keeps the range from the description (2Hz to 8GHz).
        /// </summary>
        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            string optStr = QueryCommand("*OPT?");
            foreach (string opt in HardwareWorker.ParseOPTString(optStr))
            {
            }
            // The tests run in order and the first match wins. "ESW-8" matches "8" and gets 8GHz,
            // "ESW-26" reaches the third test and gets 26.5GHz, and "ESW-44" gets 44GHz. A string
            // containing both "8" and "26.5" would take the 8GHz branch.
            if (devIDNInfo.Model.StartsWith("ESW"))
            {
                if (devIDNInfo.Model.Contains("8"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "8GHz");
                }
                else if (devIDNInfo.Model.Contains("26.5"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("ESW-26"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "26.5GHz");
                }
                else if (devIDNInfo.Model.Contains("44"))
                {
                    Utils.SetFrequencyRange(descWrapper, "2Hz", "44GHz");
                }
            }
			//Device driver label in menu with "Instrument identification"
            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        /// <summary>
        /// Brings the instrument to a known state and applies every setting that stays fixed across
        /// measurements. Without a SingleFrequency parameter, only the reset and the display
        /// setting are sent.
        /// </summary>
        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            // Service requests are enabled before the reset, because StartMeasurement relies on
            // SRQ timeouts while it waits for a sweep.
            EnableSRQ();

            // *RST returns every instrument setting to its default and *CLS clears the status
            // registers. Everything sent afterwards therefore starts from the same baseline,
            // whatever a previous session left behind.
            WriteSafe("*RST;*CLS;");
            WriteSafe("SYST:DISP:UPDATE ON");

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // instrument selection
                WriteSafe("INST:SEL " + "REC");
                // Levels are requested in dBm, and the later data format command leaves replies as
                // text. StartMeasurement depends on this, since it parses the trace reply with
                // StringToDouble. Continuous sweeping is switched off so that each INIT performs
                // exactly one measurement.
                WriteSafe(":UNIT:POW DBM");
                WriteSafe(":FORM:DATA REAL");
                WriteSafe("FORMAT ASC");
                WriteSafe(":INIT:CONT OFF");

                //Reference Oscilator
                string ro_ = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
                // With the extra arguments, ReadParameterValue yields the marker "!N/A!" when the
                // parameter is not available. In that case no oscillator command is sent and the
                // instrument keeps its reset default.
                if (!ro_.Equals("!N/A!"))
                {
                    if (ro_.Equals("Internal"))
                    {
                        WriteSafe("ROSC:SOUR INT");
                    }
                    else if (ro_.Equals("External"))
                    {
                        WriteSafe("ROSC:SOUR EXT");
                    }
                    else
                    {
                        // E10, E100, EAUTo and SYNC are already instrument keywords, so they are
                        // passed through unchanged; only Internal and External need translating to
                        // INT and EXT.
                        WriteSafe("ROSC:SOUR " + ro_);
                    }
                }

                // RF Input
                string input = Utils.ReadParameterValue(parameters, "Input");
                // The input number is appended directly, so a value of "2" produces ":INP:TYPE
                // INPUT2".
                WriteSafe(":INP:TYPE INPUT" + input);
                // Coupling is only described for input 1, so the AC/DC setting is sent only when
                // that input is selected. The variable is reused afterwards for the preamplifier
                // value.
                if (input == "1")
                {
                    input = Utils.ReadParameterValue(parameters, "Input1Coupling");
                    WriteSafe(":INP:COUP " + input);
                }

                // preamplifier
                input = Utils.ReadParameterValue(parameters, "Preamplifier");
                // Each choice sets both gain stages, so at most one amplifier is active after this
                // block. A value other than the three listed sends nothing and leaves the state
                // from the reset.
                if (input == "LNA")
                {
                    WriteSafe("INP:GAIN:STATE OFF");
                    WriteSafe("INP:GAIN:LNA:STATE ON");
                }
                else if (input == "PREAMP")
                {
                    WriteSafe("INP:GAIN:STATE ON");
                    WriteSafe("INP:GAIN:LNA:STATE OFF");	
                }
                else if (input == "OFF")
                {
                    WriteSafe("INP:GAIN:STATE OFF");
                    WriteSafe("INP:GAIN:LNA:STATE OFF");
                }

                // det:rec
                detector = Utils.ReadParameterValue(parameters, "Detector");
                WriteSafe("det:rec " + detector);
            }




        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Performs one level reading at the configured start frequency and publishes it as a data
        /// point. It does nothing for a null description or one without SingleFrequency.
        /// </summary>
        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null)
                return;

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                String f = Utils.ReadParameterValue(parameters, "Start");
                // In single-frequency mode the Start value serves as the tuning frequency and is
                // sent as the centre frequency.
                WriteSafe("SENSE:FREQUENCY:CENTER " + f);

                String s = Utils.ReadParameterValue(parameters, "InputAttenuator");
                // "Auto" switches on automatic attenuation; any other value, such as "10dB", is
                // sent as a fixed attenuation.
                if (s == "Auto")
                {
                    WriteSafe("INPUT:ATTENUATION:AUTO ON");
                }
                else
                {
                    WriteSafe("INPUT:ATTENUATION " + s);
                }

                // QPE detector does not need RBW selection
                if (detector != "QPE")
                {
                    s = Utils.ReadParameterValue(parameters, "Rbw");
                    WriteSafe("SENSE:BAND:RESOLUTION " + s);
                }

                s = Utils.ReadParameterValue(parameters, "SweepTime");
                // "Auto" lets the instrument choose the sweep time; otherwise the text value, for
                // example "50ms", is sent as given.
                if (s == "Auto")
                {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON");
                }
                else
                {
                    WriteSafe("SENSE:SWEEP:TIME " + s);
                }

                // The actual sweep time is read back, so the timeout also covers the automatic
                // case. The reply is parsed as a double, truncated to an int and increased by 10.
                // A reply of "0.05" gives 0 + 10 = 10, and "1" gives 11.
                String sweepTimeString = QueryCommand("SWE:TIME?").Trim();               
                int sweepTime = 10 + (int)Daltalix.Measurement.Settings.Utility.StringToDouble(sweepTimeString);       
                SetSRQTimeout(sweepTime);
                
                // Clearing the status first means that status events from earlier commands do not
                // get mixed up with the completion of this measurement. INIT then starts the
                // single sweep, because continuous mode was turned off in InitDevice.
                WriteSafe("*CLS");
                WriteSafe("INIT");

                // Once the sweep has been started, the timeout goes back to the fixed value of 10.
                SetSRQTimeout(10);
                

                // The trace query is sent with Write rather than WriteSafe, and its answer is
                // collected by the ReadString call that follows.
                Write("TRAC? SINGLE");

                s = ReadString();
                // The text reply is converted to a level in dBm and then rounded with RoundNicely
                // before it is stored.
                double nLevel = Measurement.Settings.Utility.StringToDouble(s);
                nLevel = Daltalix.Measurement.Settings.Utility.RoundNicely(nLevel);

                // The x value is the Start parameter read again and parsed as a number, so each
                // point pairs the tuned frequency with its measured level.
                parameters.AddDataPoint(Measurement.Settings.Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false)), nLevel);
                // The whole wrapped description, which now holds the new data point, is handed to
                // the framework's asynchronous measurement-data event.
                MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
            }
        }
    }
}
