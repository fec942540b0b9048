/*
 * Supplies SpecializedConvertor with an XSLT 1.0 stylesheet, held as a string constant, together
 * with the caller's STA document stream. The stylesheet turns sta-namespace XML into a
 * SpreadsheetML Workbook. When any sta:TestData element exists, each one becomes its own
 * Worksheet; otherwise all output goes into a single Sheet1 table. Each instance gets its own
 * in-memory copy of the stylesheet bytes, built by a static helper before the base constructor
 * runs, so instances share only the immutable string.
 */
using System.IO;

namespace Agilent.B1500.Conversion {

  /// <summary>
  /// XmlssConvertor transforms a STA document into XMLSS format.
  /// </summary>
  public class XmlssConvertor : SpecializedConvertor {

    /// <summary>
    /// The stylesheet stream is built inside the base-constructor argument list, which is why
    /// GetStyleSheetStream has to be static. documentStream is passed on exactly as the caller
    /// supplied it.
    /// </summary>
    public XmlssConvertor (Stream documentStream)
      : base(GetStyleSheetStream(), documentStream) {
    }

    /// <summary>
    /// Encodes the stylesheet string to bytes and wraps them in a new stream positioned at zero. A
    /// StreamWriter created from a bare stream writes UTF-8 without a byte-order mark, which
    /// matches the encoding declared in the XML prolog.
    /// </summary>
    static Stream GetStyleSheetStream () {
      // This using block disposes the intermediate MemoryStream, so only the bytes copied out of
      // it outlive the method.
      using (MemoryStream stylesheetStream = new MemoryStream()) {
        // Disposing the writer flushes its buffer into stylesheetStream and also closes that
        // stream. Reading the bytes before this block ends could miss unflushed text, so the copy
        // is taken afterwards.
        using (StreamWriter writer = new StreamWriter(stylesheetStream)) {
          writer.Write(stylesheetDocument);
        }
        // ToArray still returns the contents of a closed MemoryStream, so the bytes are copied
        // into a new, open stream that the caller can read from the start.
        return new MemoryStream(stylesheetStream.ToArray());
      }
    }

    static readonly string stylesheetDocument = @"<?xml version=""1.0"" encoding=""UTF-8"" ?>
<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
                              xmlns:sta=""http://agilent.com/sta""
                              xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
                              xmlns=""urn:schemas-microsoft-com:office:spreadsheet""
                              exclude-result-prefixes=""sta"">
  <xsl:output method=""xml"" encoding=""UTF-8"" indent=""yes"" />

  <xsl:template match=""/"">
    <Workbook>
      <xsl:choose>
        <xsl:when test=""boolean(//sta:TestData)"">
          <xsl:apply-templates />
        </xsl:when>
        <xsl:otherwise>
          <Worksheet ss:Name=""Sheet1"">
            <Table>
              <xsl:apply-templates />
            </Table>
          </Worksheet>
        </xsl:otherwise>
      </xsl:choose>
    </Workbook>
  </xsl:template>

  <xsl:template match=""sta:TestData"">
    <Worksheet ss:Name=""Test Data ({position()})"">
      <Table>
        <xsl:apply-templates />
      </Table>
    </Worksheet>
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
      <Row>
        <Cell><Data ss:Type=""String"">Dimension1</Data></Cell>
        <xsl:for-each select=""$vectors"">
          <Cell><Data ss:Type=""Number""><xsl:value-of select=""@Dimension1"" /></Data></Cell>
        </xsl:for-each>
      </Row>
      <Row>
        <Cell><Data ss:Type=""String"">Dimension2</Data></Cell>
        <xsl:for-each select=""$vectors"">
          <Cell><Data ss:Type=""Number""><xsl:value-of select=""@Dimension2"" /></Data></Cell>
        </xsl:for-each>
      </Row>
      <Row>
        <Cell><Data ss:Type=""String"">DataName</Data></Cell>
        <xsl:for-each select=""$vectors"">
          <Cell><Data ss:Type=""String""><xsl:value-of select=""@Name"" /></Data></Cell>
        </xsl:for-each>
      </Row>
      <xsl:for-each select=""sta:table($vectors, 'sta:DataList/sta:Data/sta:Value')/Rows"">
        <Row>
          <Cell><Data ss:Type=""String"">DataValue</Data></Cell>
          <xsl:for-each select=""Columns/Column"">
            <xsl:call-template name=""DoubleValue"" />
          </xsl:for-each>
        </Row>
      </xsl:for-each>
    </xsl:if>
  </xsl:template>

  <xsl:template match=""sta:Title"">
    <Row>
      <Cell><Data ss:Type=""String"">SetupTitle</Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
    </Row>
  </xsl:template>

  <xsl:template match=""sta:TracerTest"">
    <Row>
      <Cell><Data ss:Type=""String"">TracerTest</Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@Name"" /></Data></Cell>
    </Row>
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:PrimitiveTest"">
    <Row>
      <Cell><Data ss:Type=""String"">PrimitiveTest</Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@Name"" /></Data></Cell>
    </Row>
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:ApplicationTest"">
    <Row>
      <Cell><Data ss:Type=""String"">ApplicationTest</Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@Name"" /></Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@Affiliation"" /></Data></Cell>
    </Row>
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
      <Row>
        <Cell><Data ss:Type=""String""><xsl:value-of select=""$parmtag"" /></Data></Cell>
        <Cell><Data ss:Type=""String""><xsl:value-of select=""$parmname"" /></Data></Cell>
        <xsl:apply-templates />
        <xsl:for-each select=""../sta:Parameter[@Name=$parmname and @Index>'0']"">
          <xsl:sort select=""@Index"" data-type=""number"" />
          <xsl:apply-templates />
        </xsl:for-each>
      </Row>
    </xsl:if>
  </xsl:template>

  <xsl:template match=""sta:Number"">
    <Cell><Data ss:Type=""Number""><xsl:value-of select=""."" /></Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:Double"" name=""DoubleValue"">
    <xsl:variable name=""val"" select=""normalize-space()"" />
    <xsl:choose>
      <xsl:when test=""$val=''"">
        <Cell />
      </xsl:when>
      <xsl:when test=""$val='NaN'"">
        <Cell />
      </xsl:when>
      <xsl:when test=""$val='INF'"">
        <Cell />
      </xsl:when>
      <xsl:when test=""$val='-INF'"">
        <Cell />
      </xsl:when>
      <xsl:otherwise>
        <Cell><Data ss:Type=""Number""><xsl:value-of select=""$val"" /></Data></Cell>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match=""sta:String"">
    <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:Boolean"">
    <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:DateTime"">
    <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:Binary"">
  </xsl:template>

  <xsl:template match=""sta:Channel"">
    <Cell><Data ss:Type=""String""><xsl:value-of select=""@Type"" />(<xsl:value-of select=""."" />)</Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:Terminal"">
    <Row>
      <Cell><Data ss:Type=""String"">Terminal</Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@Name"" /></Data></Cell>
      <xsl:apply-templates />
    </Row>
  </xsl:template>

  <xsl:template match=""sta:Port"">
    <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
  </xsl:template>

  <xsl:template match=""sta:SetupData"">
    <xsl:apply-templates select=""sta:Set"">
      <xsl:with-param name=""parmtag"">Set</xsl:with-param>
    </xsl:apply-templates>
  </xsl:template>

  <xsl:template match=""sta:Set"">
    <Row>
      <Cell><Data ss:Type=""String"">Set<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" /></Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@name"" /></Data></Cell>
    </Row>
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:Collection"">
    <Row>
      <Cell><Data ss:Type=""String"">Collection<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" /></Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@name"" /></Data></Cell>
    </Row>
    <xsl:apply-templates />
  </xsl:template>

  <xsl:template match=""sta:Element"">
    <Row>
      <Cell><Data ss:Type=""String"">Element<xsl:number level=""multiple"" count=""sta:Set|sta:Collection|sta:Element"" format=""1"" /></Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""@name"" /></Data></Cell>
      <Cell><Data ss:Type=""String""><xsl:value-of select=""."" /></Data></Cell>
    </Row>
  </xsl:template>

</xsl:stylesheet>
";

  }
}
