/*
 * Drives a swept spectrum analyzer for single-frequency power readings. The constructor only fills
 * in metadata and an XML description of parameters and defaults, with no device I/O. PreInit1 then
 * fits that description to the connected unit by reading its installed option keys and its model.
 * InitDevice resets the instrument and selects the detector, and StartMeasurement programs one
 * sweep from the parameter values, waits for it, reads the marker peak and reports it as a single
 * data point. All instrument traffic goes through the inherited WriteSafe, Write, ReadString and
 * QueryCommand calls, and the parameters object carries settings in and results out.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;

namespace Daltalix.Hardware.Drivers.ESA_Series
{
        [Driver()]
        public class ESA_E_Series_HP : DeviceDriver
        {
            /// <summary>
            /// Sets only the inherited version, name and description fields, so building the driver
            /// sends nothing to the instrument.
            /// </summary>
            public ESA_E_Series_HP()
            {
                base.version = "1.0";
                base.name = "Hewlett Packard ESA-E Series";

                // Each parameter gives its choices under Values and its default under Value, with
                // Min and Max where a range applies: IEC defaults to 18, ReferenceLevel to 0dBm,
                // InputAttenuator and SweepTime to Auto, Rbw to 10kHz, Vbw to 1kHz and Span to
                // 100kHz. The FrequencyRange here fits only the first listed model; PreInit1
                // replaces it with the range of the detected model.
                base.deviceDescription = @"<Devicedescription>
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
                                          <Value>18</Value>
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
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-149dBm</Min>
                                          <Max>55dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>0dB</Min>
                                          <Max>75dB</Max>
                                          <Values customval='true'>
                                            <Val>Auto</Val>                                            
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </InputAttenuator>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>1kHz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                            
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10kHz</Value>
                                        </Rbw>
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>50MHz</Max>
                                          <Values customval='true'>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>5kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>                                            
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Min>0Hz</Min>
                                          <Max>27GHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>50Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>100kHz</Value>
                                        </Span>
                                        <SweepTime unit='ms' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>200s</Max>
                                          <Values customval='true'>
                                            <Val>1s</Val>
                                            <Val>50ms</Val>
                                            <Val>10ms</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <Detector>
                                            <Values>
                                              <Val>Auto</Val>
                                              <Val>RMS</Val>
                                              <Val>Negative</Val>
                                              <Val>Positive</Val>
                                              <Val>Sample</Val>
                                           </Values>
                                            <Value>Auto</Value>
                                        </Detector>                                       
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Hewlett Packard</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                            <Values>
                                                <Val>E4402B</Val>
                                                <Val>E4404B</Val>
                                                <Val>E4405B</Val>
                                                <Val>E4407B</Val>                                                
                                            </Values>
                                            <Value>E4402B</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>9kHz</Min>
                                          <Max>3.0GHz</Max>
                                          <Value>9kHz - 3GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>Receiver</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>MK, E4402B</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";

            }

           
            /// <summary>
            /// Changes only the description, never instrument settings: Rbw limits come from the
            /// option keys, the frequency range and attenuator limits come from the model string,
            /// and the model is stored last. Every Min and Max left untouched here keeps its value
            /// from the constructor's XML.
            /// </summary>
            protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
            {
                // Check keys
                List<string> keys = HardwareWorker.ParseOPTString(QueryCommand(":SYST:OPT?"));

                // Rbw limits change only if option 1DR is present, and 1D5 then decides the lower
                // end. For example, keys containing 1DR and 1D5 give 1Hz to 5MHz, keys containing
                // only 1DR give 10Hz to 5MHz, and keys without 1DR leave the description's 1kHz to
                // 5MHz unchanged.
                if (Utils.IsOptionPressent("1DR", keys)) {
                    if (Utils.IsOptionPressent("1D5", keys)) {
                        // Set min. RBW to 1 Hz
                        Utils.SetParameterRange(descWrapper, "1Hz", "5MHz", "Rbw");
                    }
                    else {
                        // Set min. RBW to 10 Hz
                        Utils.SetParameterRange(descWrapper, "10Hz", "5MHz", "Rbw");
                    }
                }

                // A model string that matches none of the four cases leaves the 9kHz to 3GHz range
                // and the 0dB to 75dB attenuator range from the description in place.
                switch (devIDNInfo.Model)
                {
                    case "E4402B":
                        Utils.SetFrequencyRange(descWrapper, "9kHz", "3GHz");
                        break;

                    case "E4404B":
                        Utils.SetFrequencyRange(descWrapper, "9kHz", "6.7GHz");
                        break;

                    case "E4405B":
                        Utils.SetFrequencyRange(descWrapper, "9kHz", "13.2GHz");
                        break;

                    case "E4407B":
                        // This is the only model whose attenuator maximum is lowered, from the
                        // described 75dB to 65dB.
                        Utils.SetParameterRange(descWrapper, "0dB", "65dB", "InputAttenuator");
                        Utils.SetFrequencyRange(descWrapper, "9kHz", "26.5GHz");
                        break;
                }

                // The reported model is copied even when it matched no case above, so Model can
                // hold a value outside its listed choices.
                descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
            }


            /// <summary>
            /// Sends *RST and *CLS before anything else so that later commands start from the
            /// instrument's reset state with its status cleared. Without a SingleFrequency
            /// parameter the method stops after the reset, leaving continuous sweep and detector as
            /// the reset set them.
            /// </summary>
            public override void InitDevice(DeviceDescriptionWrapper parameters)
            {
                EnableSRQ();
                WriteSafe("*RST;*CLS;");
                if (parameters.GetParameter("SingleFrequency") == null) {
                    return;
                }
                // Turns continuous sweep off so that the INIT sent by StartMeasurement starts
                // exactly one sweep, whose result the marker then reads.
                WriteSafe(":INIT:CONT OFF");
                // The stored Detector text is matched exactly and case-sensitively; a value that
                // matches no case sends no command and leaves the detector as *RST set it.
                switch (Utils.ReadParameterValue(parameters, "Detector")) {
                    case "Auto":
                        WriteSafe("DET:AUTO ON");
                        break;
                    case "Negative":
                        WriteSafe("DET NEG");
                        break;
                    case "Positive":
                        WriteSafe("DET POS");
                        break;
                    case "RMS":
                        WriteSafe("DET RMS");
                        break;
                    case "Sample":
                        WriteSafe("DET SAMP");
                        break;
                }
            }

            public override void Interrupt()
            {

            }

            /// <summary>
            /// Does nothing when parameters is null or has no SingleFrequency entry, so it neither
            /// writes to the device nor reports a data point. Otherwise it sends every setting,
            /// runs one sweep, reads the marker peak and reports one point.
            /// </summary>
            protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
            {
                if (parameters == null) {
                    return;
                }
                if (parameters.GetParameter("SingleFrequency") == null) {
                    return;
                }
                // Setup single measurement.
                // Get setup parameters from stimulus section.
                string param = Utils.ReadParameterValue(parameters, "Start");
                // Start becomes the center frequency and Span is applied around it. For example,
                // Start 100MHz with Span 100kHz sweeps from 99.95MHz to 100.05MHz, and a Span of
                // 0Hz leaves the analyzer on that single frequency.
                WriteSafe("SENSE:FREQUENCY:CENTER " + param);
                param = Utils.ReadParameterValue(parameters, "InputAttenuator");
                // Only the exact text Auto switches on automatic attenuation; any other value,
                // such as 10dB, is appended to the command exactly as stored, unit included.
                if (param == "Auto") {
                    WriteSafe("SENSE:POW:ATT:AUTO ON");
                }
                else {
                    WriteSafe("SENSE:POW:ATT " + param);
                }
                param = Utils.ReadParameterValue(parameters, "ReferenceLevel");
                // Reference level, span, Rbw and Vbw are appended exactly as stored, so each value
                // has to carry a unit the instrument accepts, such as 0dBm or 10kHz.
                WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + param);
                param = Utils.ReadParameterValue(parameters, "Span");
                WriteSafe("SENSE:FREQUENCY:SPAN " + param);
                param = Utils.ReadParameterValue(parameters, "Rbw");
                WriteSafe("SENSE:BAND:RESOLUTION " + param);
                param = Utils.ReadParameterValue(parameters, "Vbw");
                WriteSafe("SENSE:BAND:VIDEO " + param);
                param = Utils.ReadParameterValue(parameters, "SweepTime");
                // As with the attenuator, only the exact text Auto enables automatic sweep time;
                // any other value such as 50ms is sent exactly as stored.
                if (param == "Auto") {
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON;");
                }
                else {
                    WriteSafe("SENSE:SWEEP:TIME " + param);
                }
                // The sweep time is read back from the instrument because in Auto mode only the
                // instrument knows it. The timeout is 10 plus the whole seconds, since the int
                // cast drops the fraction: a reply of 0.05 gives 10 and a reply of 2.5 gives 12.
                string st = QueryCommand("SWE:TIME?").Trim();
                SetSRQTimeout(10 + (int)Utility.StringToDouble(st));
                // Start measurement
                WriteSafe("*CLS");
                WriteSafe("INIT;");
                SetSRQTimeout(10);
                // Read power value
                WriteSafe("CALC:MARK:MAX;");
                // The marker query is written and its reply read with two separate calls; the
                // reply text is then parsed to a double and passed through RoundNicely before it
                // is stored.
                Write("CALC:MARK:Y?;");
                param = ReadString();
                double value = Utility.StringToDouble(param);
                value = Utility.RoundNicely(value);
                // The point's x value is the requested Start frequency, not the frequency where
                // the marker found the peak, so each call adds one point keyed by the frequency
                // that was asked for.
                double start = Utility.StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false));
                parameters.AddDataPoint(start, value);
                // The event carries the whole wrapped parameter element, now including the newly
                // added point, so listeners read the result from that element and not from a
                // separate value.
                base.MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));

            }



        }
    }
