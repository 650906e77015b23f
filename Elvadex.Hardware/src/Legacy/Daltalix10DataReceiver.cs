/*
 * Collects one batch of measurement points delivered by a driver event and lets a caller block
 * until that batch arrives. Reset clears the stored points and creates a semaphore with a count of
 * zero, so it must run before WaitForData. ReceiverEventHandler turns each point in the event's
 * XML into a MHz frequency paired with a level in the constructor's unit, stores the array and
 * releases the semaphore once. WaitForData then returns, and Data exposes the array.
 */
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10DataReceiver
    {
        private readonly LogUnit _measurementDataUnit;
        private FrequencyLogMagnitudeItem[] _data;
        private SemaphoreSlim _semaphore;

        /// <summary>
        /// Constructor
        /// </summary>
        public Daltalix10DataReceiver(LogUnit measurementDataUnit)
        {
            _measurementDataUnit = measurementDataUnit;
        }

        /// <summary>
        /// Initlaizes the underlying structures. Can be called multiple times
        /// </summary>
        public void Reset()
        {
            _data = null;
            _semaphore?.Dispose();
            // A zero initial count makes the next WaitForData block until a handled event releases
            // it; a count left over from an earlier event cannot carry into the new round.
            _semaphore = new SemaphoreSlim(0);
        }

        public void WaitForData()
        {
            // Needs a prior Reset; until then _semaphore is null and this call throws a
            // NullReferenceException.
            _semaphore.Wait();
        }

        /// <summary>
        /// Gets the data
        /// </summary>
        public FrequencyLogMagnitudeItem[] Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Handles events sent by the Device Driver
        /// </summary>
        public void ReceiverEventHandler(object sender, DriverEventArgs e)
        {
            // An event without XML is dropped without releasing the semaphore, so a caller in
            // WaitForData keeps waiting for a later event.
            if (e == null || e.Xml == null)
                return;
            var data = new DeviceDescriptionWrapper((System.Xml.XmlElement)e.Xml);
            _data = new FrequencyLogMagnitudeItem[data.DataPoints.Count];
            var index = 0;
            foreach (var point in data.DataPoints)
            {
                // For example, a point with X 100 and Y -30 becomes 100 MHz paired with -30 in
                // _measurementDataUnit.
                _data[index++] = new FrequencyLogMagnitudeItem(
                    new FrequencyMagnitude((decimal)point.X, FrequencyUnit.MHz),
                    new LogMagnitude((decimal)point.Y, _measurementDataUnit));
            }
            _semaphore.Release();
        }
    }
}
