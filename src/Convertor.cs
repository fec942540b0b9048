using System;
using System.Collections;
using System.IO;
using System.Security.Policy;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Agilent.B1500.Conversion
{
	/// <summary>An XSLT based data converter.</summary>

	public class Convertor
	{
		/// <summary>Constructor</summary>

		/// <param name="stylesheetStream">The style-sheet stream used for conversion.</param>

		/// <param name="documentStream">The source document stream.</param>

		public Convertor(Stream stylesheetStream, Stream documentStream)
		{
			// Both inputs are parsed before the style sheet is compiled, so a null or malformed
			// stream fails here with ArgumentNullException, InvalidStylesheetException or
			// InvalidDocumentException before any compile work is done.
			IXPathNavigable stylesheet = CreateStylesheet(stylesheetStream);
			IXPathNavigable document = CreateDocument(documentStream);
			
			try
			{
				// The resolver limits what xsl:import and xsl:include may reach to what this
				// assembly's evidence permits.
				Evidence stylesheetEvidence = this.GetType().Assembly.Evidence;
				XmlSecureResolver resolver = new XmlSecureResolver(new XmlUrlResolver(), stylesheetEvidence);
				
				xslt = new XslCompiledTransform();
				// Passing null settings keeps the XsltSettings defaults, so the document()
				// function and embedded script blocks stay disabled in the style sheet.
				xslt.Load(stylesheet, null, resolver);
			}
			catch (SystemException ex)
			{
				throw new InvalidStylesheetException(ex);
			}

			// The parsed document is kept and reused, so each StoreTo call transforms the same
			// source again and can be called more than once.
			this.document = document;
		}

		/// <summary>Save the conversion result into a file.</summary>

		/// <param name="fileName">The name of the file.</param>
		
		public void StoreTo(String fileName)
		{
			if (fileName == null)
			{
				throw new ArgumentNullException();
			}

			if (fileName.Length == 0)
			{
				throw new ArgumentException();
			}

			try
			{
				// FileMode.Create truncates an existing file, so a failed conversion can leave a
				// partial or empty file behind.
				using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				{
					StoreTo(stream);
				}
			}
			catch (IOException ex)
			{
				throw new ConversionFileAccessException(ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new ConversionFileAccessException(ex);
			}
			catch (System.Security.SecurityException ex)
			{
				throw new ConversionFileAccessException(ex);
			}
		}

		/// <summary>Save the conversion result into a stream.</summary>

		/// <param name="stream">The stream for saving the conversion result.</param>
		
		public void StoreTo(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException();
			}

			Convert(stream);
		}

		/// <summary>Private methods: Conversion method</summary>

		private void Convert(Stream stream)
		{
			try
			{
				XsltArgumentList parameters = new XsltArgumentList();

				// A fresh TableGenerator per run backs the sta:table() extension function; its
				// namespace must match the xmlns:sta URI declared in the style sheet or the call
				// does not resolve.
				TableGenerator tableGenerator = new TableGenerator();
				parameters.AddExtensionObject(nameSpaceUri, tableGenerator);

				// The environment override wins over the encoding in xsl:output; with no override
				// the writer uses the style sheet's own encoding, which is UTF-8 for CsvConvertor.
				// The writer leaves the caller's stream open.
				using (StreamWriter writer = new StreamWriter(stream, xslOutputEncoding == null ? xslt.OutputSettings.Encoding : xslOutputEncoding, 1024, true))
				{
					xslt.Transform(document, parameters, writer);
				}
			}
			catch (SystemException ex)
			{
				throw new ConversionFailureException(ex);
			}
		}

		/// <summary>Private methods: utility method</summary>

		private static IXPathNavigable CreateStylesheet(Stream stylesheetStream)
		{
			if (stylesheetStream == null)
			{
				throw new ArgumentNullException();
			}

			try
			{
				return LoadDocument(stylesheetStream);
			}
			catch (SystemException ex)
			{
				throw new InvalidStylesheetException(ex);
			}
		}

		/// <summary>Private methods: utility method</summary>

		private static IXPathNavigable CreateDocument(Stream documentStream)
		{
			if (documentStream == null)
			{
				throw new ArgumentNullException();
			}

			try
			{
				return LoadDocument(documentStream);
			}
			catch (SystemException ex)
			{
				throw new InvalidDocumentException(ex);
			}
		}

		/// <summary>Private methods: reads a document without resolving external resources.</summary>

		private static XPathDocument LoadDocument(Stream stream)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are parsed so internal entities expand, but with a null resolver no external
			// DTD or entity is fetched.
			settings.DtdProcessing = DtdProcessing.Parse;
			settings.XmlResolver = null;

			// XPathDocument reads everything into memory, so disposing the reader here does not
			// affect the returned document.
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				return new XPathDocument(reader);
			}
		}

		/// <summary>Table generator used by xsl transformation.</summary>

		public class TableGenerator
		{
			/// <summary>public methods which is used by xsl.</summary>

			public XPathNodeIterator table(XPathNodeIterator vectors, string datapath)
			{
				XPathNodeIterator result = vectors;
				
				// With a null or empty path, or null vectors, the input set is returned unchanged
				// rather than a table.
				if (vectors != null && datapath != null && datapath.Length > 0)
				{
					// Count is read before MoveNext so the array is sized from the full set; with
					// zero vectors the table has no columns and maxRecord stays 0, giving no rows.
					XPathNodeIterator[] iteratorVector = new XPathNodeIterator[vectors.Count];
					int maxRecord = 0;
					int iteratorIndex = 0;
				
					while (vectors.MoveNext())
					{
						iteratorVector[iteratorIndex] = select(vectors.Current, datapath);
						maxRecord = Math.Max(maxRecord, iteratorVector[iteratorIndex].Count);
						iteratorIndex++;
					}

					Table tableVector = new Table();

					for (int index = 0; index < maxRecord; index++)
					{
						Record newRecord = new Record();

						for (int vectorIndex = 0; vectorIndex < iteratorVector.Length; vectorIndex++)
						{
							string columnValue = string.Empty;

							if (iteratorVector[vectorIndex].MoveNext())
							{
								columnValue = iteratorVector[vectorIndex].Current.Value;
							}

							newRecord.AddData(columnValue);
						}

						tableVector.AddRecord(newRecord);
					}

					result = createIterator(tableVector);
				}

				return result;
			}

			/// <summary>private methods</summary>

			private XPathNodeIterator select(XPathNavigator nav, string xpath)
			{
				// Binds the sta prefix so the caller's path can use sta-qualified names matching
				// the source document.
				XmlNamespaceManager namespaceManager = new XmlNamespaceManager(nav.NameTable);
				
				namespaceManager.AddNamespace(nameSpacePrefix, nameSpaceUri);

				XPathExpression expression = nav.Compile(xpath);
				expression.SetContext(namespaceManager);

				return nav.Select(expression);
			}

			/// <summary>private methods.</summary>

			private XPathNodeIterator createIterator(Table table)
			{
				// The table is serialized and reparsed because an XSLT extension function must
				// hand back a node set; the style sheet then walks Rows/Columns/Column under the
				// returned Table element.
				XmlSerializer serializer = new XmlSerializer(table.GetType());

				using (MemoryStream stream = new MemoryStream())
				{
					serializer.Serialize(stream, table);

					// Rewinds so XPathDocument reads from the start of what was just written.
					stream.Position = 0;

					XPathDocument doc = new XPathDocument(stream);
					XPathNavigator nav = doc.CreateNavigator();

					// The nodes live in the in-memory XPathDocument, so the iterator stays valid
					// after the stream is disposed.
					return nav.Select("//Table");
				}
			}

			/// <summary>An internal class used for serialization.</summary>

			[XmlRoot("TableRoom")]
			public class Table
			{
				[XmlArrayItem("Rows")]
				[XmlArray("Table")]
				public Record[] Rows
				{
					get
					{
						// The empty setters exist only so XmlSerializer accepts the array
						// properties; deserialized data is discarded.
						return (Record[])rows.ToArray(typeof(Record));
					}
					set
					{
					}
				}

				public void AddRecord(Record record)
				{
					rows.Add(record);
				}

				private ArrayList rows = new ArrayList();
			}

			/// <summary>An internal class used for serialization.</summary>

			public class Record
			{
				[XmlArrayItem("Column")]
				[XmlArray("Columns")]
				public string[] Columns
				{
					get
					{
						return (string[])columns.ToArray(typeof(string));
					}
					set
					{
					}
				}

				public void AddData(string data)
				{
					// A null cell becomes an empty string so it still occupies its column
					// position.
					columns.Add(data != null ? data : string.Empty);
				}

				private ArrayList columns = new ArrayList();
			}
		}

		// private fields.
		
		private const string nameSpaceUri = "http://agilent.com/sta";
		private const string nameSpacePrefix = "sta";
		
		// Output encoding used regardless of the value in the style sheet, when set.
		private static readonly Encoding xslOutputEncoding;

		private readonly XslCompiledTransform xslt;
		private readonly IXPathNavigable document;

		// private functions.

		static Convertor()
		{
			// The encoding is read once per process, so a later change to STA_XSL_OUTPUT_ENCODING
			// has no effect.
			xslOutputEncoding = ReadXslOutputEncoding();
		}

		private static Encoding ReadXslOutputEncoding()
		{
			try
			{
				string encodingName = Environment.GetEnvironmentVariable("STA_XSL_OUTPUT_ENCODING");
				
				if (encodingName == null)
				{
					return null;
				}

				// An unknown encoding name, or any other failure, falls back to null, meaning the
				// style sheet's encoding is used.
				return Encoding.GetEncoding(encodingName);
			}
			catch
			{
				return null;
			}
		}
	}
}
