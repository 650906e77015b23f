using System;
using System.Threading.Tasks;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Base of the drivers. A driver describes its instrument in deviceDescription (XML, see
    /// DeviceDescriptionWrapper) and is run by the host as: Comm set, QueryIDNExposed,
    /// PreInit1Exposed (adjusts the description to the identified instrument), InitDevice,
    /// then per measurement StartEventDispatcherExported, StartMeasurementExported,
    /// WaitUntilEventsAreHandledExported. Measured data comes back through MeasurementDataReceived.
    /// </summary>
    public abstract class DeviceDriver
    {
        protected string version;
        protected string name;
        protected string deviceDescription;

        /// <summary>
        /// The identity of the connected instrument.
        /// </summary>
        protected DeviceInfo devIDNInfo;

        private ICommunication comm;
        private bool terminationCharacterEnabled = true;
        private bool srqEnabled;
        private readonly object eventLock = new object();
        private Task lastEvent;

        /// <summary>
        /// Raised with the measured data (the command description with its data points).
        /// </summary>
        public event EventHandler<DriverEventArgs> MeasurementDataReceived;

        /// <summary>
        /// The connection to the instrument; on being set it takes the driver's
        /// TerminationCharacterEnabled.
        /// </summary>
        public ICommunication Comm
        {
            get { return comm; }
            set
            {
                comm = value;
                if (comm != null)
                    comm.TerminationCharacterEnabled = terminationCharacterEnabled;
            }
        }

        /// <summary>
        /// Whether the termination character ends commands and replies. Drivers set it in their
        /// constructor, before there is a connection; it is passed on when Comm is set.
        /// </summary>
        public bool TerminationCharacterEnabled
        {
            get { return terminationCharacterEnabled; }
            set
            {
                terminationCharacterEnabled = value;
                if (comm != null)
                    comm.TerminationCharacterEnabled = value;
            }
        }

        public string GetDescription()
        {
            return deviceDescription;
        }

        public string GetVersion()
        {
            return version;
        }

        /// <summary>
        /// Adjusts the description to the identified instrument (ranges, options, model).
        /// </summary>
        protected virtual void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
        }

        public abstract void InitDevice(DeviceDescriptionWrapper parameters);

        protected abstract void StartMeasurement(DeviceDescriptionWrapper parameters);

        public abstract void Interrupt();

        #region Entry points of the host

        /// <summary>
        /// Asks the instrument for its identity ("maker,model,serial,version").
        /// </summary>
        public DeviceInfo QueryIDNExposed(ICommunication comm)
        {
            comm.Write("*IDN?");
            string idn = comm.ReadString();
            string[] parts = (idn ?? "").Split(',');
            devIDNInfo = new DeviceInfo
            {
                IDNResponse = idn,
                Manufacturer = parts[0].Trim(),
                Model = parts.Length > 1 ? parts[1].Trim() : "",
                SerialNo = parts.Length > 2 ? parts[2].Trim() : "",
                Version = parts.Length > 3 ? parts[3].Trim() : ""
            };
            return devIDNInfo;
        }

        public void PreInit1Exposed(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            this.devIDNInfo = devIDNInfo;
            PreInit1(descWrapper, devIDNInfo);
        }

        public void StartMeasurementExported(DeviceDescriptionWrapper parameters)
        {
            StartMeasurement(parameters);
        }

        /// <summary>
        /// Starts delivering the data events of a measurement; events are delivered one after the
        /// other, in the order sent.
        /// </summary>
        public void StartEventDispatcherExported()
        {
            lock (eventLock)
            {
                if (lastEvent == null)
                    lastEvent = Task.FromResult(0);
            }
        }

        /// <summary>
        /// Returns when every data event sent so far has been handled.
        /// </summary>
        public void WaitUntilEventsAreHandledExported()
        {
            Task last;
            lock (eventLock)
            {
                last = lastEvent;
            }
            if (last != null)
                last.Wait();
        }

        #endregion

        #region Helpers for the drivers

        /// <summary>
        /// Sends the data event; it is handled on another thread.
        /// </summary>
        protected void MeasurementDataSendAsync(DriverEventArgs e)
        {
            lock (eventLock)
            {
                StartEventDispatcherExported();
                lastEvent = lastEvent.ContinueWith(t =>
                {
                    EventHandler<DriverEventArgs> handler = MeasurementDataReceived;
                    if (handler != null)
                        handler(this, e);
                });
            }
        }

        protected void Write(string command)
        {
            Comm.Write(command);
        }

        /// <summary>
        /// Sends a command and, once EnableSRQ was called, waits until the instrument has
        /// completed it (*OPC and service request).
        /// </summary>
        protected void WriteSafe(string command)
        {
            if (!srqEnabled)
            {
                Comm.Write(command);
                return;
            }
            if (!command.EndsWith(";"))
                command = command + ";";
            Comm.Write(command + "*OPC");
            Comm.WaitForSRQ();
        }

        protected string QueryCommand(string command)
        {
            Comm.Write(command);
            return Comm.ReadString();
        }

        protected string ReadString()
        {
            return Comm.ReadString();
        }

        protected byte[] Read(int length)
        {
            return Comm.Read(length);
        }

        protected void EnableSRQ()
        {
            Comm.EnableSRQ();
            srqEnabled = true;
        }

        protected void SetSRQTimeout(int sec)
        {
            Comm.SetSRQTimeout(sec);
        }

        protected void SetSTBFilter(int val)
        {
            Comm.SetSTBFilter(val);
        }

        protected double StringToDouble(string text)
        {
            return Utility.StringToDouble(text);
        }

        public static string DoubleToString(double value)
        {
            return Utility.DoubleToString(value);
        }

        #endregion
    }
}
