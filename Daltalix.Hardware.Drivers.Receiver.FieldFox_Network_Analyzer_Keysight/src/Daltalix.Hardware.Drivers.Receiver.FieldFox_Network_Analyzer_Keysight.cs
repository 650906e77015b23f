/*
 * Defines a network analyzer driver that declares no members of its own and only sets fields
 * inherited from its base analyzer class. Its one constructor turns off the termination-character
 * flag, then assigns a version string, a display name and an XML device description. The
 * description has two parts. Parameters gives each setting a default Value, usually a Values
 * choice list, and for some settings Min and Max bounds, with units written into each value.
 * DeviceInfo holds fixed facts about the instrument, each marked editable='false'.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Network_Analyzer_Keysight
{
    /// <summary>
    /// Adds no methods or fields. Each instance differs from the base class only in the values the
    /// constructor writes. To change the supported settings or their defaults, edit the description
    /// string rather than any logic.
    /// </summary>
    public class FieldFox_Network_Analyzer_Keysight : FieldFox_Network_Analyzer.FieldFox_Network_Analyzer
    {
        /// <summary>
        /// Runs after the base class constructor, as C# constructors do. The assignments here
        /// therefore replace any values the base constructor may already have put in these same
        /// fields.
        /// </summary>
        public FieldFox_Network_Analyzer_Keysight()
        {
            // This is the only setting the driver changes that is not descriptive text. It is an
            // unconditional Boolean assignment, so every instance starts with the flag off.
            TerminationCharacterEnabled = false;

            // The version is held as the text "1.2", not as a numeric type.
            version = "1.2";
            // The display name is plain text. It is kept apart from the Manufacturer and Model
            // entries inside the description.
            name = "Keysight FieldFox Network Analyzer";
            // Every Parameters entry has a Value as its default. PowerLevel, Rbw and SweepTime
            // also give Min and Max. For example, PowerLevel defaults to 0dBm within -45dBm to
            // 3dBm, and SweepTime defaults to 0.001s within 0s to 1000s. Numbers carry their unit
            // in the text, such as 100Hz or 5MHz, beside a unit attribute. FrequencyMode offers
            // only List. Points lists counts from 101 to 10001, defaults to 201, and sets
            // customval='false'. DeviceInfo records two model choices, a 5kHz to 26GHz range and a
            // TCPIP interface.
            deviceDescription = @"<Devicedescription>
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
                                        <Calibrate>
                                          <Values>
                                            <Val>Yes</Val>
                                            <Val>No</Val>
                                            <Val>Auto</Val>                                            
                                          </Values>
                                          <Value>Auto</Value>
                                        </Calibrate>
                                        <FrequencyMode>
                                          <Values>
                                            <Val>List</Val>
                                          </Values>
                                          <Value>List</Value>
                                        </FrequencyMode>
                                        <S-Parameter>
                                          <Values>
                                            <Val>S11 SWR</Val>
                                            <Val>S21 MLOG</Val>
                                            <Val>S22 SWR</Val>
                                            <Val>S12 MLOG</Val>
                                          </Values>
                                          <Value>S21 MLOG</Value>
                                        </S-Parameter>
                                        <PowerLevel type='System.Double' unit='dBm'>
                                          <Min>-45dBm</Min>
                                          <Max>3dBm</Max>
                                          <Values customval='true'>
                                            <Val>3dBm</Val>
                                            <Val>0dBm</Val>
                                            <Val>-10dBm</Val>
                                            <Val>-20dBm</Val>
                                            <Val>-30dBm</Val>
                                          </Values>
                                          <Value>0dBm</Value>
                                        </PowerLevel>                                        
                                       <ReferenceLevel unit='dB' type ='System.Double'>
                                          <Values>
                                            <Val>0dB</Val>
                                            <Val>-10dB</Val>
                                            <Val>-20dB</Val>
                                            <Val>-30dB</Val>
                                            <Val>-40dB</Val>
                                          </Values>
                                          <Value>0dB</Value>
                                        </ReferenceLevel>
                                        <Rbw unit='MHz' type='System.Double'>
                                          <Min>10Hz</Min>
                                          <Max>5MHz</Max>
                                          <Values customval='true'>                                                                                        
                                            <Val>100kHz</Val>
                                            <Val>10kHz</Val>
                                            <Val>1kHz</Val>
                                            <Val>100Hz</Val>
                                            <Val>30Hz</Val>
                                            <Val>10Hz</Val>                                            
                                          </Values>
                                          <Value>100Hz</Value>
                                        </Rbw>
                                        <SweepTime unit='s' type='System.Double'>
                                          <Min>0s</Min>
                                          <Max>1000s</Max>
                                          <Values customval='true'>                                            
                                            <Val>0.1s</Val>
                                            <Val>0.05s</Val>
                                            <Val>0.001s</Val>
                                          </Values>
                                          <Value>0.001s</Value>
                                        </SweepTime>
                                        <Points>                                        
                                          <Values customval='false'>
                                            <Val>101</Val>
                                            <Val>201</Val>
                                            <Val>401</Val>
                                            <Val>601</Val>
                                            <Val>801</Val>
                                            <Val>1001</Val>
                                            <Val>1601</Val>
                                            <Val>4001</Val>
                                            <Val>10001</Val>                                            
                                          </Values>
                                          <Value>201</Value>
                                        </Points>                                                                 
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
                                          <Value>NetworkAnalyzer</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                          <Value>TCPIP</Value>
                                        </Interface>
                                        <DriverChecked editable='false'>  
                                          <Value>JD18062014 N9916A</Value>
                                        </DriverChecked>
                                     </DeviceInfo>
                                    </Devicedescription>";
        }
    }
}
