/*
 * Abstract power-meter driver logic that, during pre-initialisation, finds which sensor channels
 * are occupied, reads each sensor's model name and stores it in the "Sensor1" or "Sensor2" device
 * parameter. For models whose name does not start with "E", it may let the user pick a name from
 * the meter's stored table catalogue in a modal WPF window. It then selects a matching correction
 * table on the meter. PreInit1 drives the flow through ReadSensorType, HandleSensorName and
 * SetSenzorTable. SetRangesForSensorName separately maps a model name to frequency and power
 * limits.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Gui;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Elvadex.Hardware.Drivers.Powermeter.Vendors
{
    public abstract class PowerMeterDriverAgilent : PowerMeterDriver
    {
        /// <summary>
        /// Reports the base PowerMeterDriver type, not this abstract class or any subclass.
        /// </summary>
        public override Type DeviceType => typeof(PowerMeterDriver);
        /// <summary>
        /// Sensor model names; each entry has a matching case in SetRangesForSensorName.
        /// </summary>
        protected string[] senzorNames = 
        {
            "None",
            "8481A",
            "8482A",
            "8482B",
            "8482H",
            "8483A",
            "8481D",
            "8485A",
            "R8486A",
            "Q8486A",
            "R8486D",
            "8487A",
            "8487D",
            "E9321A",
            "E9300A",
            "E4412A",
            "E9300B",
            "E9323A",
            "E9300H",
            "E9301A",
            "E9301H",
            "E9304A",
            "E4412A",
            "E4413A"
        };

        /// <summary>
        /// Overwrites Min and Max on the objects passed in rather than returning new ones. fr is
        /// dereferenced in every matched case, so it must not be null there; powerRange may be
        /// null, and then only the frequency limits are set. A name that matches no case leaves
        /// both objects as they were.
        /// </summary>
        protected override void SetRangesForSensorName(string sensorName, FrequencyRange fr, PowerRange powerRange)
        {
            switch (sensorName)
            {
                // The placeholder entry gets zero-width limits: 0 Hz to 0 Hz and 0 dBm to 0 dBm.
                case "None":
                    fr.Min = new FrequencyMagnitude("0MHz");
                    fr.Max = new FrequencyMagnitude("0GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("0dBm");
                        powerRange.Max = new LogMagnitude("0dBm");
                    }
                    break;
                // Two spellings share this case, so either name produces the same 10 MHz to 18 GHz
                // and -30 to +20 dBm limits.
                case "HP8481A":
                case "8481A":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-30dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                // Three models share one set of limits here. SetSenzorTable also points all three
                // at the same correction table.
                case "8482A":
                case "8482B":
                case "8482H":
                    fr.Min = new FrequencyMagnitude("100kHz");
                    fr.Max = new FrequencyMagnitude("4.2GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-35dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "8483A":
                    fr.Min = new FrequencyMagnitude("100kHz");
                    fr.Max = new FrequencyMagnitude("2GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-30dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "8481D":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-70dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "8485A":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("26.5GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-35dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                // Unlike most cases, the power maximum here is -20 dBm rather than +20 dBm, so the
                // power span is 50 dB.
                case "8487D":
                    fr.Min = new FrequencyMagnitude("50MHz");
                    fr.Max = new FrequencyMagnitude("50GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-70dBm");
                        powerRange.Max = new LogMagnitude("-20dBm");
                    }
                    break;
                case "R8486A":
                    fr.Min = new FrequencyMagnitude("26.5GHz");
                    fr.Max = new FrequencyMagnitude("40GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-35dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "Q8486A":
                    fr.Min = new FrequencyMagnitude("33MHz");
                    fr.Max = new FrequencyMagnitude("50GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-30dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "R8486D":
                    fr.Min = new FrequencyMagnitude("26.5GHz");
                    fr.Max = new FrequencyMagnitude("40GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-70dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "8487A":
                    fr.Min = new FrequencyMagnitude("50MHz");
                    fr.Max = new FrequencyMagnitude("50GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-35dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E9321A":
                    fr.Min = new FrequencyMagnitude("50MHz");
                    fr.Max = new FrequencyMagnitude("6GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-65dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E9300A":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-60dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E4412A":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-70dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E9300B":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-30dBm");
                        powerRange.Max = new LogMagnitude("+44dBm");
                    }
                    break;
                case "E9323A":
                    fr.Min = new FrequencyMagnitude("50MHz");
                    fr.Max = new FrequencyMagnitude("6GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-60dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E9300H":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("18GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-50dBm");
                        powerRange.Max = new LogMagnitude("+30dBm");
                    }
                    break;
                case "E9301A":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("6GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-60dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E9301H":
                    fr.Min = new FrequencyMagnitude("10MHz");
                    fr.Max = new FrequencyMagnitude("6GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-50dBm");
                        powerRange.Max = new LogMagnitude("+30dBm");
                    }
                    break;
                case "E9304A":
                    fr.Min = new FrequencyMagnitude("9kHz");
                    fr.Max = new FrequencyMagnitude("6GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-60dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                case "E4413A":
                    fr.Min = new FrequencyMagnitude("50Mhz");
                    fr.Max = new FrequencyMagnitude("26.5GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new LogMagnitude("-70dBm");
                        powerRange.Max = new LogMagnitude("+20dBm");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Branches on the decimal value of the device condition query. A value of 2 reads sensor 1
        /// only, and 6 reads sensors 1 and 2 in that order. A value of 4 is rejected with a request
        /// to connect channel A. Any other value, including 0, aborts initialisation with a general
        /// IOException.
        /// </summary>
        protected override void PreInit1()
        {
            var status = StringToDecimal(QueryCommand("STATUS:DEVICE:COND?"));
            if (status == 2)
            {
                ReadSensorType(1);
            }
            else if (status == 4)
            {
                throw new System.IO.IOException("Please connect powerhead to channel A");
            }
            else if (status == 6)
            {
                ReadSensorType(1);
                ReadSensorType(2);
            }
            else
            {
                throw new System.IO.IOException("Powermeter error, check powermeter manual to resolve");
            }
        }

        /// <summary>
        /// Queries the model name for one channel and resolves it, possibly through the user
        /// dialog. It writes the result to the parameter and then selects the correction table. The
        /// parameter is written only after HandleSensorName returns, so the dialog is preselected
        /// with the previous parameter value.
        /// </summary>
        private void ReadSensorType(int sensorNumber)
        {
            try
            {
                var sensorName = QueryCommand($"SERVICE:SENSOR{sensorNumber}:TYPE?").Trim();
                var newSenzorName = HandleSensorName(sensorName, sensorNumber);
                // Only 2 maps to "Sensor2"; any other number, including 1, maps to "Sensor1".
                _deviceParameters.Get<StringParameter>(sensorNumber == 2 ? "Sensor2" : "Sensor1").ValueAsString = newSenzorName;
                SetSenzorTable(newSenzorName, sensorNumber);
            }
            catch (System.IO.IOException e)
            {
                // Only an IOException whose message starts with this exact text is swallowed, and
                // the channel's parameter and table are then left unchanged. Every other
                // IOException is rethrown, and exceptions of other types are not caught here.
                if (!e.Message.StartsWith("Operation finished with error -1073807339"))
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Returns the queried name unchanged when it is null or starts with "E". Otherwise it
        /// fetches the meter's table catalogue. If the reply is empty it also returns the queried
        /// name. If not, it shows a blocking dialog and returns whatever the user left selected.
        /// </summary>
        private string HandleSensorName(string senzorName, int sensorNumber)
        {
            if (!IsOldSenzor(senzorName))
            {
                return senzorName;
            }
            var sensorListResult = QueryCommand($"MEMORY:CAT:TABL?").Trim();
            List<string> sensors = null;
            if (!string.IsNullOrEmpty(sensorListResult))
            {
                sensors = new List<string>();
                var sensorList = sensorListResult.Split(new char[] { ',' });
                // Takes every third comma-separated field starting at index 2. For a six-field
                // reply, fields 2 and 5 are used, and each has its first character removed.
                for (int i = 2; i < sensorList.Length; i += 3)
                {
                    var sensor = sensorList[i].Substring(1);
                    sensors.Add(sensor);
                }
                // Uses sensorNumber directly in the key, while ReadSensorType maps every non-2
                // number to "Sensor1". The two agree for the values 1 and 2 that PreInit1 passes.
                var sensorParameter = _deviceParameters.Get<StringParameter>($"Sensor{sensorNumber}");
                // The WPF window needs a single-threaded-apartment thread, so it runs on a new
                // thread. Join blocks the driver thread until the window closes and the thread
                // ends. senzorName is captured by the lambda, so the assignment inside it becomes
                // this method's return value.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    SensorsSelectionWindow window = new SensorsSelectionWindow();
                    window.SensorNumber = sensorNumber;
                    window.Sensors = sensors;
                    window.SelectedSensor = sensorParameter.ValueAsString;
                    // Shuts down this thread's dispatcher when the window closes, so the thread
                    // can finish and Join can return.
                    window.Closed += (object sender2, EventArgs e2) => window.Dispatcher.InvokeShutdown();
                    window.ShowDialog();
                    // If the user closes the window without changing the selection, the
                    // preselected parameter value is returned. A null selection later falls
                    // through to the "DEFAULT" table.
                    senzorName = window.SelectedSensor;
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            return senzorName;
        }

        /// <summary>
        /// A null name counts as not old. Any non-null name without a leading capital "E" counts as
        /// old, including lower-case "e" names.
        /// </summary>
        private bool IsOldSenzor(string senzorName)
        {
            return senzorName != null && !senzorName.StartsWith("E");
        }

        /// <summary>
        /// Returns without writing anything for names starting with "E". A null name passes the
        /// guard and ends with the "DEFAULT" table. So does any name that matches no case, for
        /// example a catalogue entry picked in the dialog.
        /// </summary>
        private void SetSenzorTable(string senzorName, int senzorNumber)
        {
            if (senzorName != null && !IsOldSenzor(senzorName))
            {
                return;
            }

            // Fallback table name used when the switch below matches nothing.
            var sensorTable = "DEFAULT";
            switch (senzorName)
            {
                case "8481A":
                    sensorTable = "8481A";
                    break;
                case "8482A":
                    sensorTable = "8482A";
                    break;
                // This variant, like the next one, shares the table of the first 8482 model
                // instead of having its own.
                case "8482B":
                    sensorTable = "8482A";
                    break;
                case "8482H":
                    sensorTable = "8482A";
                    break;
                case "8483A":
                    sensorTable = "8483A";
                    break;
                case "8481D":
                    sensorTable = "8481D";
                    break;
                case "8485A":
                    sensorTable = "8485A";
                    break;
                case "R8486A":
                    sensorTable = "R8486A";
                    break;
                case "Q8486A":
                    sensorTable = "Q8486A";
                    break;
                case "R8486D":
                    sensorTable = "R8486D";
                    break;
                case "8487A":
                    sensorTable = "8487A";
                    break;
                default:
                    break;
            }

            // The table name is sent in single quotes as the first correction set for the channel.
            // Correction is switched on only after it has been selected. WriteSafe is used for
            // both writes, so their failure handling differs from the QueryCommand calls above.
            WriteSafe($"SENSE{senzorNumber}:CORR:CSET1 '{sensorTable}'");
            WriteSafe($"SENSE{senzorNumber}:CORR:CSET1:STAT ON");
        }
    }
}
