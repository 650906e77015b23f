/*
 * Defines an instrument driver that adds nothing but construction-time configuration to the
 * spectrum analyzer base class it derives from. Its one member, the parameterless constructor,
 * lets the base constructor run first and then overwrites four inherited fields: a termination
 * flag, a version string, a display name and an XML device description. The XML lists each
 * adjustable setting with its default, its offered choices and, for most, numeric bounds, followed
 * by identity details marked editable='false'. No methods are added or overridden, so all runtime
 * behaviour is inherited and only these field values set this driver apart.
 */
using System;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer_Keysight
{
  /// <summary>
  /// All operations come from the base analyzer class. This subclass differs only in the values its
  /// constructor assigns, so a change to limits, defaults or identity text is made in that XML and
  /// those strings, not in any logic here.
  /// </summary>
  public class FieldFox_Spectrum_Analyzer_Keysight : FieldFox_Spectrum_Analyzer.FieldFox_Spectrum_Analyzer
  {
    /// <summary>
    /// The explicit base() call fixes the order: the base constructor finishes before any
    /// assignment below runs. Each field set here therefore replaces whatever the base set for that
    /// field, instead of being replaced by it.
    /// </summary>
    public FieldFox_Spectrum_Analyzer_Keysight() : base()
    {
      // Turns the inherited termination flag off for this instrument. Because it runs after
      // base(), it takes precedence over any default the base constructor chose.
      this.TerminationCharacterEnabled = false;
      // Plain version text for this driver. Nothing in this class reads it back or compares it.
      this.version = "1.0";
      // The display name is separate from the Manufacturer and Model entries inside the XML below.
      // Nothing here links them, so editing one leaves the other unchanged.
      this.name = "Agilent FieldFox Spectrum Analyzer";
      // This is a verbatim string, so its newlines and indentation are part of the value, and the
      // attributes use single quotes to avoid doubling double quotes. Each parameter carries a
      // Value default, and most carry Min/Max and a Values list. Every numeric choice lies within
      // its bounds, for example ReferenceLevel's 20 to -20 dBm within -50..20 dBm. Rbw and Vbw
      // declare unit MHz but write their own suffixes, so the 10kHz default equals 0.01 MHz. Span
      // has no bounds and offers 0Hz. ParameterFile appears in five lists but not in
      // ReferenceLevel.
      this.deviceDescription =
        @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='true'>
                                            <Val>192.168.0.1</Val>                                            
                                          </Values>
                                          <Value>192.168.0.1</Value>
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
                                          <Min>10Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                                                                        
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
                                        <Vbw unit='MHz' type='System.Double'>
                                          <Min>1Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>1kHz</Value>
                                        </Vbw>
                                        <Span unit='MHz' type='System.Double'>
                                          <Values customval='true'>
                                            <Val>1MHz</Val>
                                            <Val>200kHz</Val>
                                            <Val>100kHz</Val>
                                            <Val>50kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>500Hz</Val>
                                            <Val>100Hz</Val>
                                            <Val>10Hz</Val>
                                            <Val>0Hz</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>50kHz</Value>
                                        </Span>
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                            <Val>Auto</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>Auto</Value>
                                        </SweepTime>
                                        <ReferenceLevel unit='dBm' type='System.Double'>
                                          <Min>-50dBm</Min>
                                          <Max>20dBm</Max>
                                          <Values customval='true'>
                                            <Val>20dBm</Val> 
                                            <Val>10dBm</Val> 
                                            <Val>0dBm</Val> 
                                            <Val>-10dBm</Val> 
                                            <Val>-20dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </ReferenceLevel>
                                        <InputAttenuator unit='dB' type='System.Double'>
                                          <Min>10dB</Min>
                                          <Max>30dB</Max>
                                          <Values customval='true'>
                                            <Val>10dB</Val>
                                            <Val>20dB</Val>
                                            <Val>30dB</Val>                                           
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10dB</Value>
                                        </InputAttenuator>                                        
                                        <Preamplifier type='System.Boolean'>
                                          <Values>
                                            <Val>True</Val>
                                            <Val>False</Val>                                       
                                          </Values>
                                          <Value>False</Value>
                                        </Preamplifier>
                                        <Detector>
                                          <Values>
                                            <Val>Average</Val>
                                            <Val>Positive</Val>
                                            <Val>Negative</Val>
                                            <Val>Sample</Val>
                                            <Val>Normal</Val>
                                            <Val>Auto</Val>
                                          </Values>
                                          <Value>Average</Value>
                                        </Detector>                                                                                 
                                      </Parameters>
                                     <DeviceInfo>
                                        <Manufacturer editable='false'>
                                          <Value>Keysight Technologies</Value>
                                        </Manufacturer>
                                        <Model editable='false'>
                                          <Values>
                                                <Val>N9916A</Val>   
                                                <Val>N9917A</Val>
                                           </Values>
                                           <Value>N9916A</Value>
                                        </Model>
                                        <FrequencyRange editable='false'>
                                          <Min>5kHz</Min>
                                          <Max>26GHz</Max>
                                          <Value>5kHz - 26GHz</Value>
                                        </FrequencyRange>
                                        <Type editable='false'>
                                          <Value>SpectrumAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>AB11062014 N9916A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
    }
  }
}
