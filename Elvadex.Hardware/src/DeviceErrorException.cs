/*
 * An exception type that adds no members of its own; each of its four constructors passes its
 * arguments unchanged to Exception, including the protected one used when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware
{
    public class DeviceErrorException : Exception
    {
        #region Construction
        public DeviceErrorException() : base()
        {
        }
        public DeviceErrorException(String message) : base(message)
        {
        }
        public DeviceErrorException(String message, Exception innerException) : base(message, innerException)
        {
        }
        protected DeviceErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
    }
}
