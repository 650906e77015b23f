/*
 * Groups a start and a stop device parameter into one range that can be locked and printed.
 * SynchronizeRange and IntersectRange forward the given parameter to each end that is set, so a
 * null end is skipped. The ends are the Start and Stop inherited from RangeParameter<T>.
 * StartValueParameter and StopValueParameter expose them as IDeviceParameter for callers that do
 * not know T.
 */
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable()]
    [DataContract]
    public class DeviceParameterRange<T> : RangeParameter<T>, IDeviceParameterRange 
        where T : IDeviceParameter
    {
        /// <summary>
        /// Only a stored, serialized flag; nothing in this class reads it to block changes.
        /// </summary>
        [DataMember]
        private bool _isLocked = false;

        public IDeviceParameter StartValueParameter
        {
            get
            {
                return Start;
            }
        }

        public IDeviceParameter StopValueParameter
        {
            get
            {
                return Stop;
            }
        }

        public void SynchronizeRange(IDeviceParameter param)
        {
            if (StartValueParameter != null)
                StartValueParameter.SynchronizeRange(param);

            if (StopValueParameter != null)
                StopValueParameter.SynchronizeRange(param);
        }

        public void IntersectRange(IDeviceParameter param)
        {
            if (StartValueParameter != null)
                StartValueParameter.IntersectRange(param);

            if (StopValueParameter != null)
                StopValueParameter.IntersectRange(param);
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { _isLocked = value; }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides: a call through an object or base
        /// reference does not reach it. It throws NullReferenceException if either end is unset.
        /// </summary>
        public new String ToString()
        {
            return Start.ValueAsString + " - " + Stop.ValueAsString;
        }
    }
}
