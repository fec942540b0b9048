using System;
using System.Runtime.Serialization;

namespace Agilent.B1500.Nls
{
	// A base exception class that keeps the caught exception as its inner exception.

	[Serializable]
	public class NlsException : Exception
	{
		// Constructor: Standard Exception Constructor

		public NlsException()
		{
		}

		// Constructor: For inner exception operations

		public NlsException(Exception e) : base(null, e)
		{
		}

		// Constructor: For deserialization

		public NlsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class NlsException

} // namespace Agilent.B1500.Nls
