/*
 * An exception type with only a parameterless constructor and a message constructor, adding no
 * data to Exception.
 */
using System;

namespace Elvadex.Common.Exceptions
{
	public class MessageException : Exception
	{
		public MessageException()
			:
				base()
		{
			
		}

		public MessageException(string message)
			:
				base(message)
		{
			
		}
	}
}
