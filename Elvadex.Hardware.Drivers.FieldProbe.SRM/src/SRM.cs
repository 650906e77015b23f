using System;
using System.Collections.Generic;
using System.Globalization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;


namespace Elvadex.Hardware.Drivers.FieldProbe.SRM
{
    public class SRM : FieldProbeDriver
    {
        FrequencyRange _frequencyRange;
        FieldStrengthRange _fieldStrengthRange;
        readonly StringParameter SerialNumber;
        private string modelNrTemplate;
        double curMR, maxMR, minMR;
        bool reachTop, reachBottom;
        string ERR_REQ, BUF_STR, strBufMinMaxMR;
        FrequencyParameter curFspan;
        List<Double> lst_MR;
        FrequencyParameter SRM_3000_Freq;
        readonly FieldProbeSpecsValueParameter _probeParameter;
        FieldStrengthParameter _fieldStrengthParameter;

        public SRM()
        {
            modelNrTemplate = "SRM-0000";
            ERR_REQ = "";
            BUF_STR = "";
            strBufMinMaxMR = "";
            lst_MR = new List<Double>();
            SRM_3000_Freq = new FrequencyRange(min: "100kHz", max: "3GHz") { IsReadonly = true };
            //set Demo to false for real measurement
            Demo = false;
            manufacturer = "NARDA";
            models = new StringParameter(new[] { "SRM-3000", "SRM-3006" });
            version = (float)1.1;
            _interface = new EnumParameter<Interfaces>(Interfaces.ASRL, Interfaces.ASRL.ToString());
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });
            _frequencyRange = new FrequencyRange(min: "2Hz", max: "40GHz") { IsReadonly = true };
            _fieldStrengthRange = new FieldStrengthRange(null, null, "1.8 V/m", "800 V/m") { IsReadonly = true };

            _deviceParameters.Add(_frequencyRange);
            _deviceParameters.Add(_fieldStrengthRange);

            // Fspan accepts only the listed steps from 10 kHz to 3 GHz, or Full, and its default
            // is 100 kHz.
            _specialParameters.Add(new FrequencyParameter("Fspan", "100kHz", "10kHz", "3GHz",
                    "10kHz", "20kHz", "30kHz", "50kHz", "100kHz",
                    "200kHz", "300kHz", "500kHz", "1MHz", "2MHz",
                    "3MHz", "5MHz", "10MHz", "20MHz",
                    "30MHz", "50MHz", "100MHz", "300MHz", "500MHz", "1GHz",
                    "2GHz", "3GHz", "Full"));

            // RBW accepts only the listed steps from 1 kHz to 100 kHz, or Full, even though its
            // upper limit is declared as 3 GHz.
            _specialParameters.Add(new FrequencyParameter("RBW", "100kHz", "1kHz", "3GHz",
                   "1kHz", "2kHz", "3kHz", "5kHz", "10kHz", "20kHz",
                   "30kHz", "50kHz", "100kHz", "Full"));

            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true};
            // The handler is empty, so a change of the probe selection by itself sends nothing to
            // the meter.
            _probeParameter.ParameterValueChanged += (IDeviceParameter parameter) => { };
            _deviceParameters.Add(_probeParameter);


            SerialNumber = new StringParameter("Antenna SN:", "----") { IsReadonly = true };
            _specialParameters.Add(SerialNumber);

            _fieldStrengthParameter = new FieldStrengthParameter("Field Strength", "0.5V/m");
            _specialParameters.Add(_fieldStrengthParameter);
        }

        public override void SetNrReads(IDeviceParameter nrReads)
        {
            Console.WriteLine("SetNrReads set to: " + nrReads.ValueAsString);
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        private SensorsList CreateSensorsList()
        {
            var sensorList = new List<FieldProbeSpecification>
                             {
                                 new SRM_3581(),
                                 new SRM_3006()
                             };
            return new SensorsList(sensorList);
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // These serial settings (115200 baud, 8 data bits, no parity, one stop bit, no flow
            // control) must match the meter's port, or no command is understood.
            conn.SetComPortBaudrate(115200);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);
            // The meter ends each message with a semicolon (ASCII 59), so reads stop at that
            // character and not at a line feed.
            conn.SetComPortTermChar(59);

            conn.TerminationCharacterEnabledAndAdded = true;
            // The driver adds the semicolon to every command it writes, so command strings in this
            // class never include it.
            conn.TerminationCharacter = (byte)59;

            conn.SetComPortEndOut(Visa32.VI_ASRL_END_NONE);
            conn.SetComPortEndIn(Visa32.VI_ASRL_END_TERMCHAR);

            conn.SetComPortEndIn(Visa32.VI_ASRL_END_TERMCHAR);

            conn.ClearBuffer();

            // Every read waits up to 2000 ms; a query the meter does not answer fails after this
            // time instead of blocking.
            conn.SetComPortTimeout(2000);

            //send remote ON
            this.Write("Remote ON");
            
            //try to clear read data
            try { ReadString(); }
            catch 
            { 
                conn.ClearBuffer();
            }

            //check if RemoteON was succeeded
            try
            {
                // The meter has to confirm remote mode before any other command is sent. An
                // IOException here is rethrown with a message asking the user to restart the
                // probe.
                string remoteRequest = this.QueryCommand("Remote?");
                if (!remoteRequest.Contains("ON")) { throw new System.IO.IOException("Probe not in remote mode."); }
            }
            catch (System.IO.IOException ex)
            {
                throw new System.IO.IOException("Cannot start remote control. Please restart field probe.", ex);
            }

            try
            {
                //find model number
                var devInfoString = this.QueryCommand("DEV_INFO?");
                int indexOfMinimunCharacter_SRM_ = devInfoString.IndexOf("SRM-");
                // The model number is taken as exactly as many characters as modelNrTemplate,
                // starting at "SRM-". For example, "...SRM-3006..." gives the eight characters
                // "SRM-3006".
                int indexOfMaximumCharacter_SRM_ = devInfoString.IndexOf("SRM-") + modelNrTemplate.Length;
                string modelNr = devInfoString.Substring(indexOfMinimunCharacter_SRM_, indexOfMaximumCharacter_SRM_ - indexOfMinimunCharacter_SRM_);
                //Set mode spectrum
                this.Write("MODE SPECTRUM");
                //reset error
                ERR_REQ = this.QueryCommand("ERROR?");

                //Set F_MODE to CENT_SPAN, so we can set center frequency and span. There are other options like start_stop etc.
                this.Write("F_MODE CENT_SPAN");
                //reset error
                ERR_REQ = this.QueryCommand("ERROR?");

                //Set Unit to V/m as standard
                this.Write("UNIT V/m");
                //reset error
                ERR_REQ = this.QueryCommand("ERROR?");

                //fetch installed field probe from field probe
                string activeAntenna = this.QueryCommand("CT_ANT_SEL?");
                //the read string has a header and itself, remove header before and set the probe then
                var activeAntennaArray = activeAntenna.Split(new Char[] { ',' });

                var availableProbes = CreateSensorsList().GetNames();
                //activeAntennaArray[1] is the parameter we set
                foreach (string availProbe in availableProbes)
                {
                    // Field 0 of the CT_ANT_SEL? reply is a header and field 1 is the antenna
                    // name. A sensor is chosen when its name ends with that field, and only the
                    // first match is used.
                    if (availProbe.EndsWith(activeAntennaArray[1]))
                    {
                        _probeParameter.ValueAsString = availProbe;
                        //update the minmax to the field probe
                        //BUGFIX:0001:
                        var curFreqRange = _probeParameter.Magnitude.Value.FrequencyRange;
                        FrequencyRange readFreqRange = _probeParameter.Magnitude.Value.FrequencyRange;

                        if (models.ValueAsString == "SRM-3000")
                        {
                            FrequencyUnit oldUnitMin = curFreqRange.Min.Unit;
                            FrequencyUnit oldUnitMax = curFreqRange.Max.Unit;
                            FrequencyUnit fixMinUnit = SRM_3000_Freq.Min.Unit;
                            FrequencyUnit fixMaxUnit = SRM_3000_Freq.Max.Unit;

                            //convert both to same unit
                            readFreqRange.Min.ConvertToUnit(FrequencyUnit.Hz);
                            readFreqRange.Max.ConvertToUnit(FrequencyUnit.Hz);
                            SRM_3000_Freq.Min.ConvertToUnit(FrequencyUnit.Hz);
                            SRM_3000_Freq.Max.ConvertToUnit(FrequencyUnit.Hz);
                            //if Min read is smaller than the SRM-3000 Min..
                            if (readFreqRange.Min.Value < SRM_3000_Freq.Min.Value)
                            {
                                //Set SRM-3000 Min
                                SRM_3000_Freq.Min.ConvertToUnit(fixMinUnit);
                                _frequencyRange.Min = SRM_3000_Freq.Min;
                            }
                            else
                            {
                                //else set read magnitude
                                curFreqRange.Min.ConvertToUnit(oldUnitMin);
                                _frequencyRange.Min = curFreqRange.Min;
                            }
                            //if Max read is bigger than the SRM-3000 Max..
                            if (readFreqRange.Max.Value > SRM_3000_Freq.Max.Value)
                            {
                                //set SRM-3000 Max
                                SRM_3000_Freq.Max.ConvertToUnit(fixMaxUnit);
                                _frequencyRange.Max = SRM_3000_Freq.Max;
                            }
                            else
                            {
                                //else set read magnitude
                                curFreqRange.Max.ConvertToUnit(oldUnitMax);
                                _frequencyRange.Max = curFreqRange.Max;
                            }
                        }
                        else
                        { _frequencyRange.Min = curFreqRange.Min; _frequencyRange.Max = curFreqRange.Max; }
                        //BUGFIXEND:0001
                        //update the minmax to the field probe
                        var curFieldStrengthRange = _probeParameter.Magnitude.Value.FieldStrengthRange;
                        _fieldStrengthRange.Min = curFieldStrengthRange.Min;
                        _fieldStrengthRange.Max = curFieldStrengthRange.Max;
                        //update the serial number to the field probe
                        this.SerialNumber.ValueAsString = this._probeParameter.Magnitude.Value.Version;
                        break;
                    }
                }
                // Every model except the SRM-3006 scans the measurement range values, so that
                // lst_MR holds the values the meter accepts from MR_LIMITS minimum to maximum.
                if (models.ValueAsString != "SRM-3006")
                {
                    //SRM-3000 needs to read all MR to get maximum of field strength
                    Console.WriteLine("*****************");
                    Console.WriteLine("Reading MR data from SRM-3000");
                    Console.WriteLine("*****************");
                    curMR = 0;
                    maxMR = 0;
                    minMR = 0;

                    ERR_REQ = "";
                    BUF_STR = "";
                    strBufMinMaxMR = "";
                    BUF_STR = this.QueryCommand("MR_LIMITS?");
                    //remove first and last character([ and ])
                    strBufMinMaxMR = BUF_STR.Substring(1, BUF_STR.Length - 2);
                    //split into an array
                    var resultMinMax = strBufMinMaxMR.Split(new Char[] { ',' });
                    //convert to double and store
                    minMR = Double.Parse(resultMinMax[0], System.Globalization.CultureInfo.InvariantCulture);
                    maxMR = Double.Parse(resultMinMax[1], System.Globalization.CultureInfo.InvariantCulture);
                    Console.WriteLine("minMR: " + minMR.ToString() + " & maxMR:" + maxMR.ToString());
                    //keep lst_MR and actually used MR synchronous
                    lst_MR.Add(minMR);
                    //start with minMR
                    curMR = minMR;
                    ///!Careful! This is no serious increment. I will get heavy overshooting as I increment with plus 15% in each step
                    ///But since I don't want or need resolution but only the extreme values, it is fast and thats what counts.
                    while (curMR < maxMR)
                    {
                        // Each step raises the value by 15 %, so the number of steps is about
                        // log(max/min)/log(1.15). For example, 0.1 to 100 takes about 50 steps.
                        curMR = curMR * 1.15;

                        //set MR. This command will also write into field probe memory.
                        this.Write("MR " + curMR.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                        // Querying ERROR? after every command reads and resets the meter's error
                        // state, so each reply in ERR_REQ belongs to the command just sent.
                        ERR_REQ = this.QueryCommand("ERROR?");
                        Console.WriteLine("calculated and set MR is: " + curMR.ToString() + ". And Error is: " + ERR_REQ);

                        //And read the actually read MR, not set one!
                        BUF_STR = this.QueryCommand("MR?");
                        // The reply is enclosed in one leading and one trailing character, as with
                        // MR_LIMITS?, and both are removed before parsing.
                        BUF_STR = BUF_STR.Substring(1, BUF_STR.Length - 2);
                        curMR = Double.Parse(BUF_STR, System.Globalization.CultureInfo.InvariantCulture);
                        ERR_REQ = this.QueryCommand("ERROR?");
                        Console.WriteLine("read MR is: " + curMR.ToString() + ". And Error is: " + ERR_REQ);
                        // Only values below maxMR are stored here. maxMR is added once after the
                        // loop, so the list runs from minMR to maxMR with no duplicate at the top.
                        if (curMR < maxMR) { lst_MR.Add(curMR); }
                    }
                    //and now the missing maxMR
                    lst_MR.Add(maxMR);
                    Console.WriteLine("left loop and stored maxMR: " + maxMR.ToString());
                    Console.WriteLine("*****************");
                    Console.WriteLine("FINISH READING MR");
                    Console.WriteLine("*****************");
                }
            }
            catch (Exception ex)
            { throw new Exception("Message: " + ex.Message + "\n ErrorSource: " + ex.Source); }
        }

        protected override void PreInit1()
        {
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            var curFreqCent = magnitude.GetValue(FrequencyUnit.Hz);
            //BUGFIX:0002
            //correct the decision to set the fcent from command. Since we cannot see the actualy set span from SRM-command as user,
            //we cannot be sure that the fcent is moved out of the available frequency range.
            //With this fix we calc left_border = fcent - span/2 and right_border = fcent + span/2.
            //if we are just inside the fieldprobes borders we set the command, if not nothing is sent.
            Decimal? fcent_max = (curFreqCent + (curFspan.Magnitude.GetValue(FrequencyUnit.Hz) / 2));
            Decimal? fcent_max_max = _frequencyRange.Max.GetValue(FrequencyUnit.Hz);
            Decimal? fcent_min = (curFreqCent - (curFspan.Magnitude.GetValue(FrequencyUnit.Hz) / 2));
            Decimal? fcent_max_min = _frequencyRange.Min.GetValue(FrequencyUnit.Hz);
            if (fcent_max < fcent_max_max && fcent_min > fcent_max_min)
            {
                this.Write("F_CENT " + magnitude.ValueAsString);
                ERR_REQ = this.QueryCommand("ERROR?");
            }
            //BUGFIXEND:0002
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
        }

        public override void SetFspan(FrequencyParameter ParamFspan)
        {
            curFspan = ParamFspan;
            // The span is sent in Hz with a dot as the decimal separator.
            this.Write("F_SPAN " + ParamFspan.Magnitude.GetValue(FrequencyUnit.Hz).ToDotValueString());
            ERR_REQ = this.QueryCommand("ERROR?");
        }

        // The parameter setters are found by reflection with an IDeviceParameter argument.
        public void SetFspan(IDeviceParameter ParamFspan) => SetFspan((FrequencyParameter)ParamFspan);

        public void SetRBW(IDeviceParameter ParamRBW) => SetRBW((FrequencyParameter)ParamRBW);

        public override void SetRBW(FrequencyParameter ParamRBW)
        {
            this.Write("RBW " + ParamRBW.Magnitude.GetValue(FrequencyUnit.Hz).ToDotValueString());
            ERR_REQ = this.QueryCommand("ERROR?");
        }

        public override FieldProbeOutput ReadData()
        {
            // The marker value is the fourth comma-separated field of the MRK_VALUE? reply.
            decimal max_val = Convert.ToDecimal(QueryCommand("MRK_VALUE?").Split(new Char[] { ',' })[3], System.Globalization.CultureInfo.InvariantCulture);

            // The lookup uses an exact double match with the values in lst_MR. A value that is not
            // in the list gives -1, which clears both reachTop and reachBottom. The last index
            // sets reachTop and index 0 sets reachBottom.
            int idxDVM_V = lst_MR.FindIndex(a => a == curMR);
            if (idxDVM_V >= lst_MR.Count - 1)
            { reachTop = true; reachBottom = false; }
            else if (idxDVM_V == 0)
            { reachTop = false; reachBottom = true; }
            else
            { reachTop = false; reachBottom = false; }

            // The marker value is the total, in V/m (the unit set at connection).
            FieldStrengthMagnitude fs_MR = new FieldStrengthMagnitude(max_val, FieldStrengthUnit.Vperm);
            fs_MR.FieldStrengthFType = FieldStrengthMagnitude.FType.Electric;
            // The total is split evenly across three axes: each axis is sqrt(total^2 / 3). For
            // example, 3 V/m gives sqrt(9 / 3) = 1.73 for each axis.
            double MV_total = Math.Sqrt(Math.Pow((double)fs_MR.Value.Value, 2) / 3);
            FieldStrengthMagnitude resultXX = fs_MR.GetCopy();
            FieldStrengthMagnitude resultYY = fs_MR.GetCopy();
            FieldStrengthMagnitude resultZZ = fs_MR.GetCopy();
            // All three axes get the same value, so each axis contributes an equal share of the
            // total.
            resultXX.Value = (Decimal)MV_total;
            resultYY.Value = (Decimal)MV_total;
            resultZZ.Value = (Decimal)MV_total;

            return new FieldProbeOutput(resultXX, resultYY, resultZZ, fs_MR, null);
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            switch (axis)
            {
                case FieldAxis.X: return new AngleMagnitude(0, AngleUnit.Degree);
                case FieldAxis.Y: return new AngleMagnitude(120, AngleUnit.Degree);
                case FieldAxis.Z: return new AngleMagnitude(240, AngleUnit.Degree);
                default: return new AngleMagnitude(0, AngleUnit.Degree);
            }
        }
    }
}
