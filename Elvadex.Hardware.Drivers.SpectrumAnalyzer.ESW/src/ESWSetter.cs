/*
 * Converts the user-facing parameters into instrument commands. Several setters ignore the param
 * argument and read the current value back from DeviceParameters by name, and SetInput also pulls
 * the coupling so one call sets both. Changes that move the reference level limits refresh min and
 * max through ReadReferenceLevelRange. The preamp and tracking generator setters act only on the
 * option flags that PreInit1 sets.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.ESW
{
    //String passé à la fonction comme param sert à être sauvegardé dans la database
    public partial class ESW
    {
        // Set Reference Oscillator
        public virtual void SetReferenceOscillator(IDeviceParameter param)
        {
            var osc = this.DeviceParameters.GetParameterValueString("ReferenceOscillator");

            // Only the Internal and External choices produce a command here; the other listed
            // values send nothing.
            if(osc == "Internal")
                WriteSafe("ROSC:SOUR INT");
            else if(osc == "External")
                WriteSafe("ROSC:SOUR EXT");
        }

        // set input and coupling
        public virtual void SetInput(IDeviceParameter param)
        {
            val = DeviceParameters.GetParameterValueString("Input");

            // Input protection is disabled before input 2 is selected.
            if(val == "2")       
                WriteSafe("INP:ATT:LIM OFF");           // no input protection on 2      
            
            // For example, input "2" with coupling "DC" sends ":INP:TYPE INPUT2" and then
            // ":INP2:COUP DC".
            WriteSafe(":INP:TYPE INPUT" + val );                                                    // select input  
            WriteSafe(":INP" + val + ":COUP " + DeviceParameters.GetParameterValueString("Coupling"));   // select coupling

        }

        // set input attenuation
        public virtual void SetInputAttenuator(IDeviceParameter param)
        {
            string atten = ((LogMagnitudeParameter)param).ValueInDefaultUnitsAsString;

            // Auto is detected by comparing the formatted value with the enum name, not by a
            // numeric value.
            if (atten == SpecialValuesEnum.Auto.ToString()) 
                WriteSafe("INPUT:ATTENUATION:AUTO ON");
            else
                WriteSafe("INPUT:ATTENUATION " + atten); 

            // Reference level range has changed
            ReadReferenceLevelRange();
        }

        // option built in 
        public virtual void SetPreamplifier(IDeviceParameter param)
        {
            // si la machine à une option préampli
            if (preamp)
                {
                // Without the preamp option this block is skipped and no command is sent.
                val = DeviceParameters.GetParameterValueString("Preamplifier");

                if (val == "On")
                    WriteSafe("INP:GAIN:LNA:STAT ON");
                else if (val == "Off")
                    WriteSafe("INP:GAIN:LNA:STAT OFF");

                // Reference level range has changed
                ReadReferenceLevelRange();
            }
        }

        public virtual void SetTrackingGenerator(IDeviceParameter param)
        {
            val = DeviceParameters.GetParameterValueString("TrackingGenerator");
           
            if (val == "ON")
            {
                // The level is sent and frequency coupling is turned on before the output is
                // enabled, so the source starts at the requested power.
                val = DeviceParameters.GetParameterValueString("TrackingGeneratorLevel");
                WriteSafe("SOUR:EXT:FREQ:COUP ON");
                WriteSafe("SOUR:EXT:POW " + val);
                WriteSafe("SOUR:EXT ON");
            }
            // si appareil possède B10 warm up tracking generator even if "off"
            else if(preserveTg)
                WriteSafe("SOUR:EXT OFF");
        }

        public virtual void SetReferenceLevel(IDeviceParameter param)
        {
            // Only the number is sent; the range check against min and max happens later, in
            // PreStart.
            WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + ((LogMagnitudeParameter)param).Magnitude.ToDotValueString());
        }

        public virtual void SetDetector(IDeviceParameter param)
        {
            string detect = ((StringParameter)param).ValueAsString;

            // Any non-Auto choice is sent as given, for example "SENSE:DETECTOR Positive".
            if (detect == SpecialValuesEnum.Auto.ToString())
                WriteSafe("SENSE:DETECTOR:AUTO ON");
            else
                WriteSafe("SENSE:DETECTOR " + detect);
        }

        // set VBW
        public virtual void SetVbw(IDeviceParameter param)
        {
            WriteSafe("SENSE:BAND:VIDEO " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString);
        }

        public virtual void SetSweepTime(IDeviceParameter param)
        {
            try
            {
                // this flag tags the measurement as Uncalibrated
                CheckDeviceUncalibrated = true;
                // The flag is raised before the command is built and is cleared in finally even if
                // sending fails, so it reads true only during this call.
                string sTime = ((TimeParameter)param).ValueInDefaultUnitsAsString;
                if (sTime == SpecialValuesEnum.Auto.ToString())
                    WriteSafe("SENSE:SWEEP:TIME:AUTO ON ");
                else
                    WriteSafe("SENSE:SWEEP:TIME " + sTime);
            }
            finally
            {
                // reset flag once set time complete
                CheckDeviceUncalibrated = false;
            }

        }
    }
}
