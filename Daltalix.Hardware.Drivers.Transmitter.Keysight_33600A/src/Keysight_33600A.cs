/*
 * Drives a waveform generator as a single-frequency transmitter by sending it text commands. The
 * constructor fills in a fixed XML device description that lists the selectable parameters and
 * their defaults. PreInit1 then narrows the frequency range and records the model taken from the
 * identification reply. InitDevice resets the instrument, sets the amplitude unit to dBm, selects
 * a sine wave and chooses the reference clock. StartMeasurement writes the frequency and level and
 * turns the output on, and the bare level it sends is read as dBm only because InitDevice set that
 * unit beforehand.
 */
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;
using System;

namespace Daltalix.Hardware.Drivers.Transmitter.Keysight_33600A
{

  /// <summary>
  /// The attribute marks the class as a driver, and all of its behaviour comes from overriding the
  /// DeviceDriver hooks below.
  /// </summary>
  [DriverAttribute]
  public class Keysight_33600A : DeviceDriver
  {
    /// <summary>
    /// Sets only the identity fields and the description text; no instrument traffic happens here.
    /// </summary>
    public Keysight_33600A()
      : base()
    {
      version = "1.2";
      name = "Keysight 33600A";
      // Each parameter holds its allowed entries under Values, and customval='true' permits
      // entries outside that list. Value is the default, so the address defaults to 29, the level
      // to 0 dBm and the delay to ParameterFile. The level is bounded from -56 to 23 dBm. The 1 Hz
      // to 120 MHz frequency range is only the starting value, which PreInit1 narrows for 80 MHz
      // models.
      deviceDescription = @"<Devicedescription>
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
                                            <Val>192.168.10.10</Val>
                                          </Values>
                                          <Value>29</Value>
                                        </IEC>
                                        <ForceInit type='System.Boolean'>
                                          <Value>False</Value>
                                        </ForceInit>                                        
                                        <FrequencyMode editable='false'>
                                            <Value>Single</Value>
                                        </FrequencyMode>
                                        <PowerLevel unit='dBm' type ='System.Double'>
                                          <Min>-56dBm</Min>
                                          <Max>23dBm</Max>
                                          <Values customval='true'>
                                            <Val>23dBm</Val>                                            
                                            <Val>16dBm</Val>
                                            <Val>10dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>
                                        <Delay unit='s' type ='System.Double'>
                                          <Min>0</Min>
                                          <Max>100</Max>
                                          <Values customval ='true'>
                                            <Val>0</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>ParameterFile</Value>
                                        </Delay>
                                        <ReferenceOscilator>
                                          <Values>
                                            <Val>Internal</Val>
                                            <Val>External</Val>                                            
                                          </Values>
                                          <Value>Internal</Value>
                                        </ReferenceOscilator>
                                      </Parameters>
                                      <DeviceInfo>                                       
                                        <Manufacturer editable='false'>
                                          <Value>Agilent Technologies</Value>
                                        </Manufacturer>                                        
                                         <Model editable='false'>
                                            <Values>
                                                <Val>33611A</Val>
                                                <Val>33612A</Val>
                                                <Val>33621A</Val>
                                                <Val>33622A</Val>
                                            </Values>
                                            <Value>33622A</Value>
                                         </Model>
                                         <Type editable='false'>  
                                            <Value>Transmitter</Value>
                                         </Type>                                        
                                        <FrequencyRange editable='false'>
                                          <Min>1Hz</Min>
                                          <Max>120MHz</Max>
                                          <Value>1 Hz - 120 MHz</Value>
                                        </FrequencyRange>
                                        <Interface editable='true'>
                                          <Values>
                                            <Val>GPIB</Val>
                                            <Val>TCPIP</Val>                                          
                                          </Values>  
                                          <Value>GPIB</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>Checked JD131211</Value>
                                        </DriverChecked>
                                      </DeviceInfo>
                                    </Devicedescription>";
    }


    /// <summary>
    /// Runs with the parsed identification reply, before InitDevice, and adjusts the description to
    /// match the instrument actually connected.
    /// </summary>
    protected override void PreInit1(Measurement.Settings.DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
    {
        // The first two digits of the model number pick the upper limit: 3361x models are cut to
        // 80 MHz and 3362x models keep 120 MHz. For example, a reply of "33612A" leaves the range
        // at 1Hz to 80MHz.
        switch (devIDNInfo.Model)
        {
            case "33611A":
                Utils.SetFrequencyRange(descWrapper, "1Hz", "80MHz");
                break;
            case "33612A":
                Utils.SetFrequencyRange(descWrapper, "1Hz", "80MHz");
                break;
            case "33621A":
                Utils.SetFrequencyRange(descWrapper, "1Hz", "120MHz");
                break;
            case "33622A":
                Utils.SetFrequencyRange(descWrapper, "1Hz", "120MHz");
                // A model string not listed here matches no case, so the range stays as the
                // description sets it.
                break;
        }

        // The reported model is written even when it matched no case above, so the Model parameter
        // can hold a value outside its listed Values.
        descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
      
    }

    /// <summary>
    /// Called with the user's parameter set. The SCPI commands are sent in order: reset, unit,
    /// waveform, then reference source.
    /// </summary>
    public override void InitDevice(Measurement.Settings.DeviceDescriptionWrapper parameters)
    {
      
      // Service requests are turned on before the reset command is written.
      EnableSRQ();
      // *RST returns the instrument to its defaults and *CLS clears its status registers, so every
      // later setting starts from a known state.
      WriteSafe("*RST;*CLS");

        // This unit choice lets StartMeasurement send the power level as a plain number of dBm.
        WriteSafe("SOURCE:VOLTAGE:UNIT DBM");
        WriteSafe("FUNC SIN");


        // A result of "!N/A!" causes the reference clock command to be skipped, leaving the source
        // as the reset put it.
        string refOsc = Utils.ReadParameterValue(parameters, "ReferenceOscilator", 0, false);
        if (!refOsc.Equals("!N/A!"))
        {
            // Only the exact text "Internal" selects the internal clock. Any other value,
            // including "External", falls through to the external source.
            if (refOsc.Equals("Internal"))
            {
                WriteSafe("ROSC:SOUR INT");
            }

            else
            {
                WriteSafe("ROSC:SOUR EXT");
            }
        }
        

    }


    public override void Interrupt()
    {
      //not used for this device
    }

    /// <summary>
    /// A null parameter set, or one without a SingleFrequency entry, returns without sending
    /// anything, so the output stays in its previous state.
    /// </summary>
    protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
    {
            if (parameters == null)
                return;

            if (parameters.GetParameter("SingleFrequency") != null)
            {
                // The frequency is taken from the first entry of the Start parameter. It is
                // appended to the command as it stands, so it must already be in a form the
                // instrument accepts.
                string freq = Daltalix.Hardware.Common.Utils.ReadParameterValue(
                    parameters, "Start", 0, true);
                WriteSafe("SOURCE:FREQUENCY " + freq);

                // This value is written without a unit suffix and relies on the dBm unit set in
                // InitDevice.
                string powerLevel = Utils.ReadParameterValue(parameters, "PowerLevel", 0, true);
                
                WriteSafe("SOURCE:VOLTAGE " + powerLevel);
                // The output is switched on only after both the frequency and the level have been
                // written, so the signal starts at the requested settings.
                WriteSafe("OUTP ON");



            }
      }

  }
}
