/*
 * Declares an IOException subtype for connection-open failures; each constructor forwards its
 * arguments unchanged to the matching IOException base constructor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;


namespace Elvadex.Hardware.Visa {
	public class ConnectionOpenException : IOException {

		public ConnectionOpenException() {
		}

		public ConnectionOpenException(string message) : base(message) {
		}

		public ConnectionOpenException(string message, int hresult) : base(message, hresult) {
		}

		public ConnectionOpenException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Serialization constructor that restores the exception's state through the base class
		/// when an instance is deserialized.
		/// </summary>
		protected ConnectionOpenException(SerializationInfo info, StreamingContext context) :
			base(info, context) {
		}


	}
}
