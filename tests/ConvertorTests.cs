/*
 * Tests the convertors end to end on an in-memory sample measurement document. Xml turns a string
 * into a UTF-8 stream, Bytes runs StoreTo into a memory stream and returns what was written, and
 * Output decodes those bytes as text. Each fact builds its own convertor; only the encoding test
 * touches process state, an environment variable it sets and clears around a separate AppDomain.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using Agilent.B1500.Conversion;
using Xunit;

public class ConvertorTests
{
	const string Sta = "xmlns:sta='http://agilent.com/sta'";

	/// <summary>
	/// Vg is given twice, Index 1 before Index 0, and the expected CSV line "Vg, 1, 1.5" shows the
	/// values joined in index order. Id has two values, one of them NaN, against three for Vd, so
	/// the data table gets blank cells.
	/// </summary>
	const string Document = "<sta:TestData " + Sta + "><sta:TestSetup><sta:Title>T &amp; 1</sta:Title>"
		+ "<sta:ApplicationTest Name='Id-Vd' Affiliation='CMOS'><sta:TestParameterList>"
		+ "<sta:Parameter Name='Vg' Index='1'><sta:Double>1.5</sta:Double></sta:Parameter>"
		+ "<sta:Parameter Name='Vg' Index='0'><sta:Double>1</sta:Double></sta:Parameter></sta:TestParameterList>"
		+ "<sta:TerminalList><sta:Terminal Name='Drain'><sta:Port>SMU1</sta:Port><sta:Channel Type='SMU'>1</sta:Channel></sta:Terminal></sta:TerminalList>"
		+ "</sta:ApplicationTest></sta:TestSetup><sta:MeasurementData><sta:DataVectorSet>"
		+ "<sta:DataVector Name='Vd' Dimension1='3' Dimension2='1'><sta:DataList><sta:Data><sta:Value>0</sta:Value></sta:Data>"
		+ "<sta:Data><sta:Value>0.5</sta:Value></sta:Data><sta:Data><sta:Value>1</sta:Value></sta:Data></sta:DataList></sta:DataVector>"
		+ "<sta:DataVector Name='Id' Dimension1='2' Dimension2='1'><sta:DataList><sta:Data><sta:Value>1E-6</sta:Value></sta:Data>"
		+ "<sta:Data><sta:Value>NaN</sta:Value></sta:Data></sta:DataList></sta:DataVector></sta:DataVectorSet></sta:MeasurementData></sta:TestData>";

	static Stream Xml(string text)
	{
		return new MemoryStream(Encoding.UTF8.GetBytes(text));
	}

	static byte[] Bytes(Convertor convertor)
	{
		MemoryStream stream = new MemoryStream();
		convertor.StoreTo(stream);
		// StoreTo leaves the caller's stream open, so it is read back from the start.
		stream.Position = 0;
		return new BinaryReader(stream).ReadBytes((int)stream.Length);
	}

	static string Output(Convertor convertor)
	{
		return new StreamReader(new MemoryStream(Bytes(convertor))).ReadToEnd();
	}

	[Fact]
	public void CsvConvertorWritesSetupAndDataTable()
	{
		// The leading empty element means the output begins with a line break. The escaped
		// ampersand comes out as a plain "&", and the channel shows as Type(number). Both the NaN
		// and the missing third Id value give an empty cell.
		Assert.Equal(new[] {
			"",
			"SetupTitle, T & 1",
			"ApplicationTest, Id-Vd, CMOS",
			"TestParameter, Vg, 1, 1.5",
			"Terminal, Drain, SMU1, SMU(1)",
			"Dimension1, 3, 2",
			"Dimension2, 1, 1",
			"DataName, Vd, Id",
			"DataValue, 0, 1E-6",
			"DataValue, 0.5, ",
			"DataValue, 1, " }, Output(new CsvConvertor(Xml(Document))).Split('\n'));
	}

	[Fact]
	public void XmlssConvertorWritesWorksheet()
	{
		XmlDocument result = new XmlDocument();
		result.LoadXml(Output(new XmlssConvertor(Xml(Document))));
		XmlNamespaceManager ns = new XmlNamespaceManager(result.NameTable);
		ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");

		Assert.Equal("Test Data (1)", result.SelectSingleNode("/ss:Workbook/ss:Worksheet/@ss:Name", ns).Value);
		// Picks the second row whose first cell reads DataValue, which is the 0.5 row: its Vd cell
		// must be typed Number, and its Id cell, from NaN, must hold no Data element.
		XmlNodeList cells = result.SelectNodes("//ss:Row[ss:Cell[1]/ss:Data='DataValue'][2]/ss:Cell", ns);
		Assert.Equal(3, cells.Count);
		Assert.Equal("0.5", cells[1].InnerText);
		Assert.Equal("Number", cells[1].SelectSingleNode("ss:Data/@ss:Type", ns).Value);
		Assert.Empty(cells[2].ChildNodes);
	}

	[Fact]
	public void ConvertorRunsOwnStylesheetWithTable()
	{
		string stylesheet = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' " + Sta + ">"
			+ "<xsl:output method='text'/><xsl:template match='/'>"
			+ "<xsl:for-each select=\"sta:table(//sta:V, 'sta:D')/Rows\"><xsl:for-each select='Columns/Column'>"
			+ "<xsl:value-of select='.'/>;</xsl:for-each>|</xsl:for-each>"
			+ "<xsl:value-of select=\"count(sta:table(//sta:V, ''))\"/></xsl:template></xsl:stylesheet>";
		// The document binds the same namespace to prefix m, so matching goes by namespace, not
		// prefix. The two V elements become side-by-side columns, giving rows "1;a;" and "2;;",
		// with the shorter column padded.
		string document = "<r xmlns:m='http://agilent.com/sta'><m:V><m:D>1</m:D><m:D>2</m:D></m:V><m:V><m:D>a</m:D></m:V></r>";

		Assert.Equal("1;a;|2;;|2", Output(new Convertor(Xml(stylesheet), Xml(document))));
	}

	[Fact]
	public void StoreToFileWritesConversion()
	{
		string fileName = Path.GetTempFileName();
		try
		{
			new CsvConvertor(Xml(Document)).StoreTo(fileName);
			Assert.Contains("DataName, Vd, Id", File.ReadAllText(fileName));
		}
		finally
		{
			File.Delete(fileName);
		}
	}

	[Fact]
	public void EnvironmentSetsOutputEncoding()
	{
		// The encoding is read once per AppDomain, so the conversion runs in a new one.
		AppDomain domain = AppDomain.CreateDomain("encoding", null, AppDomain.CurrentDomain.SetupInformation);
		// Set before the callback so the new domain sees it on its first conversion, and cleared
		// in finally so later tests get the default.
		Environment.SetEnvironmentVariable("STA_XSL_OUTPUT_ENCODING", "utf-16");
		try
		{
			domain.DoCallBack(ConvertInDomain);
		}
		finally
		{
			Environment.SetEnvironmentVariable("STA_XSL_OUTPUT_ENCODING", null);
		}
		byte[] bytes = (byte[])domain.GetData("output");
		AppDomain.Unload(domain);

		// FF FE is the little-endian UTF-16 byte order mark, which matches the Encoding.Unicode
		// decode below.
		Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
		Assert.Contains("DataName, Vd, Id", Encoding.Unicode.GetString(bytes));
	}

	static void ConvertInDomain()
	{
		// Static, so the callback delegate carries no test-class instance across the domain
		// boundary; the bytes come back through domain data.
		AppDomain.CurrentDomain.SetData("output", Bytes(new CsvConvertor(Xml(Document))));
	}

	[Fact]
	public void NullAndEmptyArgumentsAreRefused()
	{
		Assert.Throws<ArgumentNullException>(() => new CsvConvertor(null));
		Assert.Throws<ArgumentNullException>(() => new Convertor(null, Xml(Document)));
		Assert.Throws<ArgumentNullException>(() => new CsvConvertor(Xml(Document)).StoreTo((Stream)null));
		Assert.Throws<ArgumentNullException>(() => new CsvConvertor(Xml(Document)).StoreTo((string)null));
		// Assert.Throws requires the exact type, so an empty path must throw ArgumentException
		// itself, while null arguments throw its ArgumentNullException subtype.
		Assert.Throws<ArgumentException>(() => new CsvConvertor(Xml(Document)).StoreTo(""));
	}

	[Fact]
	public void FailuresWrapTheCaughtException()
	{
		// Malformed XML surfaces as XmlException and well-formed non-stylesheet XML as
		// XsltException, both wrapped at construction time.
		Assert.IsAssignableFrom<XmlException>(Assert.Throws<InvalidStylesheetException>(() => new Convertor(Xml("<xsl"), Xml(Document))).InnerException);
		Assert.IsAssignableFrom<XsltException>(Assert.Throws<InvalidStylesheetException>(() => new Convertor(Xml("<a/>"), Xml(Document))).InnerException);
		Assert.IsAssignableFrom<XmlException>(Assert.Throws<InvalidDocumentException>(() => new CsvConvertor(Xml("<sta:TestData"))).InnerException);

		string terminate = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
			+ "<xsl:template match='/'><xsl:message terminate='yes'>stop</xsl:message></xsl:template></xsl:stylesheet>";
		// Construction succeeds here; the terminating message fires only when Output runs StoreTo.
		Assert.NotNull(Assert.Throws<ConversionFailureException>(() => Output(new Convertor(Xml(terminate), Xml(Document)))).InnerException);

		// A fresh GUID folder does not exist, so opening the output file fails with an IOException
		// subtype.
		string missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "out.csv");
		Assert.IsAssignableFrom<IOException>(Assert.Throws<ConversionFileAccessException>(() => new CsvConvertor(Xml(Document)).StoreTo(missingFolder)).InnerException);
	}
}
