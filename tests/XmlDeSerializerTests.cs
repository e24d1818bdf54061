/*
 * xUnit tests that pin down the behaviour of the XmlDeSerializer helpers and XmlDictionary through
 * round trips and checks on the raw output. The checks cover clone behaviour, metadata stripping,
 * file encodings, stream ownership, writer settings and dictionary layout. Each test gets its own
 * temporary directory, created in the constructor and deleted recursively in Dispose. Pin supplies
 * a sample Part whose ignored Note shows which members survive serialization.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Aldario.Common.XmlUtilities;
using Xunit;

namespace Aldario.Common.XmlUtilities.Tests
{
    public class Part
    {
        public string Name;
        public int Count;

        /// <summary>
        /// Note is left out of the XML, so clones and read-back copies have it null.
        /// </summary>
        [XmlIgnore]
        public string Note;
    }

    /// <summary>
    /// Map sits between two plain strings, so a correct After after a round trip shows the
    /// dictionary read stopped exactly at its own end element.
    /// </summary>
    public class Holder
    {
        public string Before;
        public XmlDictionary<string, int> Map;
        public string After;
    }

    public class XmlDeSerializerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own random
        /// directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public XmlDeSerializerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static Part Pin()
        {
            return new Part { Name = "Pin", Count = 2, Note = "kept out" };
        }

        [Fact]
        public void CloneCopiesSerializedMembersOnly()
        {
            Part part = Pin();
            Part copy = XmlDeSerializer.CloneXMLElements(part);

            Assert.NotSame(part, copy);
            Assert.Equal("Pin", copy.Name);
            Assert.Equal(2, copy.Count);
            Assert.Null(copy.Note);
        }

        [Fact]
        public void SerializeToStringKeepsOrClearsMetaData()
        {
            // Passing false keeps the XML declaration and the xsi/xsd namespace declarations; the
            // one-argument call strips both.
            string full = XmlDeSerializer.XMLSerializeToString(Pin(), false);
            // Serializing to a .NET string declares utf-16, whatever the later use.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>", full);
            Assert.Contains("xmlns:xsi=", full);

            string clear = XmlDeSerializer.XMLSerializeToString(Pin());
            Assert.StartsWith("<Part>", clear);
            Assert.DoesNotContain("<?xml", clear);
            Assert.DoesNotContain("xmlns", clear);
            Assert.Equal(2, XmlDeSerializer.XMLDeserializeString<Part>(clear).Count);
        }

        [Fact]
        public void SerializeToFileUsesGivenEncodingOrUtf8AndReplacesTheFile()
        {
            string path = Path.Combine(dir, "part.xml");

            XmlDeSerializer.XMLSerializeToFile(path, Pin(), Encoding.Unicode);
            Assert.Contains("encoding=\"utf-16\"", File.ReadAllText(path, Encoding.Unicode));
            Assert.Equal("Pin", XmlDeSerializer.XMLDeserializeFile<Part>(path, Encoding.Unicode).Name);

            // The UTF-8 file is shorter than the UTF-16 one it replaces, so any leftover bytes
            // would follow the root element and fail the read below.
            XmlDeSerializer.XMLSerializeToFile(path, Pin(), removeNamespaceDeclarations: true);
            byte[] bytes = File.ReadAllBytes(path);
            // The first three bytes must be the UTF-8 byte order mark; decoding starts after it.
            Assert.Equal(Encoding.UTF8.GetPreamble(), bytes[..3]);
            string text = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
            Assert.Contains("encoding=\"utf-8\"", text);
            Assert.DoesNotContain("xmlns", text);
            Assert.Equal(2, XmlDeSerializer.XMLDeserializeFile<Part>(path).Count);
        }

        [Fact]
        public void EncodingStreamCallsCloseTheStream()
        {
            MemoryStream written = new MemoryStream();
            XmlDeSerializer.XMLSerializeToStream(written, Pin());
            // The overloads without writer settings close the stream when done, so CanWrite and
            // later CanRead turn false.
            Assert.False(written.CanWrite);
            Assert.Contains("encoding=\"utf-8\"", Encoding.UTF8.GetString(written.ToArray()));

            MemoryStream read = new MemoryStream(written.ToArray());
            Assert.Equal("Pin", XmlDeSerializer.XMLDeserializeStream<Part>(read).Name);
            Assert.False(read.CanRead);
        }

        [Fact]
        public void WriterSettingsSetIndentationAndEncodingAndLeaveTheStreamOpen()
        {
            string path = Path.Combine(dir, "tabs.xml");
            XmlDeSerializer.XMLSerializeToFileUsingTabsForIndentation(path, Pin());
            string text = File.ReadAllText(path);
            Assert.Contains("encoding=\"utf-8\"", text);
            // Child elements are indented with one tab after a newline.
            Assert.Contains("\n\t<Name>Pin</Name>", text);

            using (MemoryStream stream = new MemoryStream())
            {
                var settings = new XmlWriterSettings { Indent = false, Encoding = Encoding.Unicode };
                // The trailing true leaves the stream open; Indent false puts the root directly
                // after the declaration with no newline.
                XmlDeSerializer.XMLSerializeToStream(stream, Pin(), settings, true);
                Assert.True(stream.CanWrite);
                string xml = Encoding.Unicode.GetString(stream.ToArray());
                Assert.Contains("encoding=\"utf-16\"?><Part><Name>Pin</Name>", xml);
                Assert.DoesNotContain("xmlns", xml);
            }
        }

        [Fact]
        public void DictionaryRoundTripsAsRootAndAsMember()
        {
            var map = new XmlDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            string xml = XmlDeSerializer.XMLSerializeToString(map);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // XPath positions start at 1, so item[2] is the entry "b"; each value is wrapped in an
            // element named after its type.
            Assert.Equal("2", doc.SelectSingleNode("/dictionary/item[2]/value/int").InnerText);
            // Assert.Equal on two dictionaries compares their entries, not references.
            Assert.Equal(map, XmlDeSerializer.XMLDeserializeString<XmlDictionary<string, int>>(xml));

            var holder = new Holder { Before = "x", Map = map, After = "y" };
            Holder copy = XmlDeSerializer.CloneXMLElements(holder);
            Assert.Equal(map, copy.Map);
            Assert.Equal("x", copy.Before);
            Assert.Equal("y", copy.After);
        }

        [Fact]
        public void EmptyDictionaryReadsBackEmpty()
        {
            // A self-closing root with no items must read back as an empty dictionary rather than
            // fail.
            Assert.Empty(XmlDeSerializer.XMLDeserializeString<XmlDictionary<string, int>>("<dictionary />"));

            var holder = new Holder { Map = new XmlDictionary<string, int>(), After = "y" };
            Holder copy = XmlDeSerializer.CloneXMLElements(holder);
            Assert.Empty(copy.Map);
            // After still reads back, so the empty Map element was consumed without swallowing the
            // next sibling.
            Assert.Equal("y", copy.After);
        }
    }
}
