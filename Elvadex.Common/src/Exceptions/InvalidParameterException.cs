/*
 * Exception type with no extra state; its constructors only pass an optional message and inner
 * exception to Exception.
 */
using System;

namespace Elvadex.Common.Exceptions
{
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException() { }
        public InvalidParameterException(string message) : base(message) { }
        public InvalidParameterException(string message, Exception innerException) : base(message, innerException) { }
    }
}
