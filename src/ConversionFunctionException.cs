using Agilent.B1500.Nls;
using System;
using System.Runtime.Serialization;

namespace Agilent.B1500.Conversion
{
	// A base exception class for conversion errors.

	[Serializable] 
	public class ConversionFunctionException : NlsException
	{
		// Constructor: Standard Exception Constructor

		public ConversionFunctionException()
		{
		}

		// Constructor: Standard Exception Constructor

		public ConversionFunctionException(SystemException e) : base(e)
		{
		}

		// Constructor: For inner exception operations
		public ConversionFunctionException(ConversionFunctionException e) : base(e)
		{
		}

		// Constructor: For deserialization
		public ConversionFunctionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class ConversionFunctionException

	// An exception thrown when the conversion operation fails.

	[Serializable] 
	public class ConversionFailureException : ConversionFunctionException
	{
		// Constructor: Standard Exception Constructor

		public ConversionFailureException()
		{
		}

		// Constructor: Standard Exception Constructor

		public ConversionFailureException(SystemException e) : base(e)
		{
		}

		// Constructor: For inner exception operations
		public ConversionFailureException(ConversionFunctionException e) : base(e)
		{
		}

		// Constructor: For deserialization
		public ConversionFailureException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class ConversionFailureException

	// An exception thrown when the style-sheet is not readable.

	[Serializable] 
	public class InvalidStylesheetException : ConversionFunctionException
	{
		// Constructor: Standard Exception Constructor

		public InvalidStylesheetException()
		{
		}

		// Constructor: Standard Exception Constructor

		public InvalidStylesheetException(SystemException e) : base(e)
		{
		}

		// Constructor: For inner exception operations
		public InvalidStylesheetException(ConversionFunctionException e) : base(e)
		{
		}

		// Constructor: For deserialization
		public InvalidStylesheetException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class InvalidStylesheetException

	// An exception thrown when the conversion source document is not readable.

	[Serializable]
	public class InvalidDocumentException : ConversionFunctionException
	{
		// Constructor: Standard Exception Constructor

		public InvalidDocumentException()
		{
		}

		// Constructor: Standard Exception Constructor

		public InvalidDocumentException(SystemException e) : base(e)
		{
		}

		// Constructor: For inner exception operations
		public InvalidDocumentException(ConversionFunctionException e) : base(e)
		{
		}

		// Constructor: For deserialization
		public InvalidDocumentException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class InvalidDocumentException

	// An exception thrown when the file operation for conversion target is failed.

	[Serializable]
	public class ConversionFileAccessException : ConversionFunctionException
	{
		// Constructor: Standard Exception Constructor

		public ConversionFileAccessException()
		{
		}

		// Constructor: Standard Exception Constructor

		public ConversionFileAccessException(SystemException e) : base(e)
		{
		}

		// Constructor: For inner exception operations
		public ConversionFileAccessException(ConversionFunctionException e) : base(e)
		{
		}

		// Constructor: For deserialization
		public ConversionFileAccessException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

	} // public class ConversionFileAccessException

} // namespace Agilent.B1500.Conversion
