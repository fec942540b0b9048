/*
 * Turns an STA XML document into comma-separated text by handing an embedded XSLT style sheet and
 * the caller's document stream to the base convertor, which compiles the sheet once and applies it
 * on each StoreTo call. The sheet writes one line per title, test, terminal, setup entry and Index
 * 0 parameter, and skips TestDefinition and Binary content. For each DataVectorSet it writes
 * Dimension1, Dimension2 and DataName header lines, then one DataValue line per row that the
 * sta:table extension builds from the vectors. For example, vectors holding 3 and 2 values give
 * three DataValue lines, the last ending in an empty cell, since missing, NaN and infinite values
 * print as a bare separator.
 */
using System.IO;

namespace Agilent.B1500.Conversion
{
	/// <summary>An STA XML file to Excel-CSV convertor.</summary>

	public class CsvConvertor : SpecializedConvertor
	{
		// private constants.
		
		private static readonly string stylesheetDocument =
			@"<?xml version=""1.0"" encoding=""UTF-8"" ?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
                              xmlns:sta=""http://agilent.com/sta"">
  <xsl:output method=""text"" encoding=""UTF-8"" />

  <xsl:template match=""/"">
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:TestData"">
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:MeasurementData"">
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:TestSetup"">
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:TestDefinition"">
  </xsl:template>

  <xsl:template match=""sta:DataVectorSet"">
    <xsl:variable name=""vectors"" select=""sta:DataVector"" />
    <xsl:if test=""count($vectors)>0"">
      <xsl:text>
Dimension1</xsl:text>
      <xsl:for-each select=""$vectors"">
        <xsl:text>, </xsl:text>
        <xsl:value-of select=""@Dimension1"" />
      </xsl:for-each>
      <xsl:text>
Dimension2</xsl:text>
      <xsl:for-each select=""$vectors"">
        <xsl:text>, </xsl:text>
        <xsl:value-of select=""@Dimension2"" />
      </xsl:for-each>
      <xsl:text>
DataName</xsl:text>
      <xsl:for-each select=""$vectors"">
        <xsl:text>, </xsl:text>
        <xsl:value-of select=""@Name"" />
      </xsl:for-each>
      <xsl:for-each select=""sta:table($vectors, 'sta:DataList/sta:Data/sta:Value')/Rows"">
        <xsl:text>
DataValue</xsl:text>
        <xsl:for-each select=""Columns/Column"">
          <xsl:call-template name=""DoubleValue"" />
        </xsl:for-each>
      </xsl:for-each>
    </xsl:if>
  </xsl:template>

  <xsl:template match=""sta:Title"">
SetupTitle, <xsl:value-of select=""."" disable-output-escaping=""yes"" />
  </xsl:template>

  <xsl:template match=""sta:TracerTest"">
TracerTest, <xsl:value-of select=""@Name"" disable-output-escaping=""yes"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:PrimitiveTest"">
PrimitiveTest, <xsl:value-of select=""@Name"" disable-output-escaping=""yes"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:ApplicationTest"">
ApplicationTest, <xsl:value-of select=""@Name"" disable-output-escaping=""yes"" />
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""@Affiliation"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:TestParameterList"">
    <xsl:apply-templates select=""sta:Parameter"">
      <xsl:with-param name=""parmtag"">TestParameter</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:DutParameterList"">
    <xsl:apply-templates select=""sta:Parameter"">
      <xsl:with-param name=""parmtag"">DutParameter</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:AnalysisParameterList"">
    <xsl:apply-templates select=""sta:Parameter"">
      <xsl:with-param name=""parmtag"">AnalysisSetup</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:MetaData/sta:ParameterList"">
    <xsl:apply-templates select=""sta:Parameter"">
      <xsl:with-param name=""parmtag"">MetaData</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:TerminalList"">
    <xsl:apply-templates select=""sta:Terminal"" />
  </xsl:template>

  <xsl:template match=""sta:Parameter"">
    <xsl:param name=""parmtag"">UnknownParameter</xsl:param>
    <xsl:if test=""@Index='0'"">
      <xsl:variable name=""parmname"" select=""@Name"" />
      <xsl:text xml:space=""preserve"">
</xsl:text>
      <xsl:value-of select=""$parmtag"" />
      <xsl:text>, </xsl:text>
      <xsl:value-of select=""$parmname"" disable-output-escaping=""yes"" />
      <xsl:apply-templates />
      <xsl:for-each select=""../sta:Parameter[@Name=$parmname and @Index>'0']"">
        <xsl:sort select=""@Index"" data-type=""number"" />
        <xsl:apply-templates />
      </xsl:for-each>
    </xsl:if>
  </xsl:template>

  <xsl:template match=""sta:Number"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""."" />
  </xsl:template>

  <xsl:template match=""sta:Double"" name=""DoubleValue"">
    <xsl:variable name=""val"" select=""normalize-space()"" />
    <xsl:text>, </xsl:text>
    <xsl:if test=""$val!='' and $val!='NaN' and $val!='INF' and $val!='-INF'"">
      <xsl:value-of select=""$val"" />
    </xsl:if>
  </xsl:template>

  <xsl:template match=""sta:String"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""."" />
  </xsl:template>

  <xsl:template match=""sta:Boolean"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""."" />
  </xsl:template>

  <xsl:template match=""sta:DateTime"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""."" />
  </xsl:template>

  <xsl:template match=""sta:Binary"">
  </xsl:template>

  <xsl:template match=""sta:Channel"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""@Type"" disable-output-escaping=""yes"" />
    <xsl:text>(</xsl:text>
    <xsl:value-of select=""."" />
    <xsl:text>)</xsl:text>
  </xsl:template>

  <xsl:template match=""sta:Terminal"">
Terminal, <xsl:value-of select=""@Name"" disable-output-escaping=""yes"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:Port"">
    <xsl:text>, </xsl:text>
    <xsl:value-of select=""."" />
  </xsl:template>

  <xsl:template match=""sta:SetupData"">
    <xsl:apply-templates select=""sta:Set"">
      <xsl:with-param name=""parmtag"">Set</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:Set"">
Set<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" />, <xsl:value-of select=""@name"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:Collection"">
Collection<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" />, <xsl:value-of select=""@name"" />
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:Element"">
Element<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" />, <xsl:value-of select=""@name"" />, <xsl:value-of select=""."" />
  </xsl:template>

</xsl:stylesheet>
";

		/// <summary>Constructor</summary>

		public CsvConvertor(Stream documentStream)
			: base(GetStyleSheetStream(), documentStream)
		{
		}

		/// <summary>private methods.</summary>

		private static Stream GetStyleSheetStream()
		{
			// Builds the style sheet as an in-memory stream for the base constructor. It is static
			// because it runs in the base-constructor argument list, before the instance exists.
			// The text is encoded again on each construction. The temporary stream only collects
			// the encoded bytes, and they are copied out before it is disposed.
			using (MemoryStream tempStream = new MemoryStream())
			{
				// A StreamWriter given no encoding writes UTF-8 without a byte order mark, which
				// agrees with the encoding named in the sheet's XML declaration. Disposing the
				// writer flushes the text into tempStream and closes it, so the bytes are only
				// complete once this block ends.
				using (StreamWriter writer = new StreamWriter(tempStream))
				{
					// The verbatim string starts directly with the XML declaration; any whitespace
					// or text placed before it would make the reader reject the style sheet, which
					// surfaces as InvalidStylesheetException from the base constructor.
					writer.Write(stylesheetDocument);
				}

				// ToArray still returns the bytes of a closed MemoryStream, and wrapping them in a
				// new stream gives the base constructor an open stream positioned at zero;
				// returning tempStream itself would hand over a stream already closed by the
				// writer.
				return new MemoryStream(tempStream.ToArray());
			}
		}
	}
}
