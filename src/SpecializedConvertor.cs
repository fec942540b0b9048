/*
 * Common base for built-in style-sheet convertors; it only forwards both streams to Convertor.
 */
using System.IO;

namespace Agilent.B1500.Conversion
{
	/// <summary>A pre-defined convertor class.</summary>

	public abstract class SpecializedConvertor : Convertor
	{
		protected SpecializedConvertor(Stream stylesheetStream, Stream documentStream)
			: base(stylesheetStream, documentStream)
		{
		}
	}
}
