/*
 * Runs one conversion from the command line: the first argument picks the CSV or XMLSS convertor,
 * or else names a stylesheet file, and the converted input is stored at the output path.
 */
using System;
using System.IO;
using Agilent.B1500.Conversion;

// Converts a file: Example <csv|xmlss|style-sheet.xsl> <input.xml> <output>
static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 3)
		{
			Console.Error.WriteLine("usage: Example <csv|xmlss|style-sheet.xsl> <input.xml> <output>");
			return 1;
		}

		using (Stream document = File.OpenRead(args[1]))
		{
			Convertor convertor = args[0] == "csv" ? new CsvConvertor(document)
				: args[0] == "xmlss" ? new XmlssConvertor(document)
				: (Convertor)new Convertor(File.OpenRead(args[0]), document);
			convertor.StoreTo(args[2]);
		}
		return 0;
	}
}
