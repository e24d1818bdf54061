/*
 * Converts objects of a generic type to and from XML text, streams and files using XmlSerializer,
 * building a new serializer for typeof(T) on every call. File helpers open the path with
 * FileMode.Create, which creates or truncates it, and pass the FileStream to the matching stream
 * overload. That overload writes either through a StreamWriter with an encoding, defaulting to
 * UTF-8, or through an XmlWriter shaped by XmlWriterSettings. XmlDictionary gives Dictionary an
 * IXmlSerializable form built from item, key and value elements.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Aldario.Common.XmlUtilities
{
    public class XmlDeSerializer
    {
        /// <summary>
        /// Copies obj by serializing it to XML text and deserializing that text. Only members
        /// XmlSerializer writes, such as public read/write properties and fields, carry over, and
        /// the rest keep the defaults the new object gets.
        /// </summary>
        public static T CloneXMLElements<T>(T obj)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            using (StringWriter stringWriter = new StringWriter(new StringBuilder()))
            {
                xmlSerializer.Serialize(stringWriter, obj);
                stringWriter.Flush();
                StringReader sr = new StringReader(stringWriter.ToString());
                return (T)xmlSerializer.Deserialize(sr);
            }

        }

        /// <summary>
        /// With clearMetaData false, the serializer's output is returned as is. Because
        /// StringWriter reports UTF-16, the declaration it starts with names utf-16.
        /// </summary>
        public static string XMLSerializeToString<T>(T obj, bool clearMetaData = true)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            StringBuilder sb = new StringBuilder(string.Empty);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps the serializer from adding its
            // xsi and xsd namespace declarations to the root element.
            ns.Add("", "");

            using (var stringWriter = new StringWriter(sb))
            {
                if(!clearMetaData)
                {
                    xmlSerializer.Serialize(stringWriter, obj);
                    return sb.ToString();
                }
                else
                {
                    xmlSerializer.Serialize(stringWriter, obj, ns);
                    string xml = sb.ToString();
                    // Removes the XML declaration up to and including its "?>", then the line
                    // break after it, which is the platform's newline (CRLF or LF).
                    var declarationStart = xml.IndexOf("<?");
                    // For "<?xml version=\"1.0\" encoding=\"utf-16\"?>", declarationStart is 0 and
                    // "?>" sits at 37, so Remove takes 37 - 0 + 2 = 39 characters, the whole
                    // declaration.
                    var declarationEnd = xml.IndexOf("?>");
                    xml = xml.Remove(declarationStart, declarationEnd - declarationStart + 2).TrimStart('\r', '\n');
                    return xml;
                }
            }
        }

        /// <summary>
        /// A null encoding becomes UTF-8 in the stream overload.
        /// </summary>
        public static void XMLSerializeToFile<T>(string fileName, T obj, Encoding encoding = null, bool removeNamespaceDeclarations = false)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                XMLSerializeToStream(fileStream, obj, encoding, removeNamespaceDeclarations);
            }
        }

        /// <summary>
        /// The encoding goes into the XmlWriterSettings, so the XmlWriter writes the file in it.
        /// Nested elements are indented one tab per level.
        /// </summary>
        public static void XMLSerializeToFileUsingTabsForIndentation<T>(string fileName, T obj, Encoding encoding = null, bool removeNamespaceDeclarations = false)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                Encoding = encoding
            };

            XMLSerializeToFile(fileName, obj, xmlWriterSettings, removeNamespaceDeclarations);
        }

        /// <summary>
        /// Lets the caller control formatting, declaration and encoding through xmlWriterSettings
        /// instead of a bare Encoding.
        /// </summary>
        public static void XMLSerializeToFile<T>(string fileName, T obj, XmlWriterSettings xmlWriterSettings, bool removeNamespaceDeclarations = false)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                XMLSerializeToStream(fileStream, obj, xmlWriterSettings, removeNamespaceDeclarations);
            }
        }

        /// <summary>
        /// Disposing the StreamWriter also closes the caller's stream, so the stream can't be used
        /// after this returns. Encoding.UTF8 writes a byte order mark first.
        /// </summary>
        public static void XMLSerializeToStream<T>(Stream stream, T obj, Encoding encoding = null, bool removeNamespaceDeclarations = false)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            using (StreamWriter sw = new StreamWriter(stream, encoding))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                if (removeNamespaceDeclarations)
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    xmlSerializer.Serialize(sw, obj, ns);
                }
                else
                {
                    xmlSerializer.Serialize(sw, obj);
                }
            }
        }

        /// <summary>
        /// The XmlWriter leaves the stream open on dispose unless xmlWriterSettings sets
        /// CloseOutput.
        /// </summary>
        public static void XMLSerializeToStream<T>(Stream stream, T obj, XmlWriterSettings xmlWriterSettings, bool removeNamespaceDeclarations = false)
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                if (removeNamespaceDeclarations)
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    xmlSerializer.Serialize(xmlWriter, obj, ns);
                }
                else
                {
                    xmlSerializer.Serialize(xmlWriter, obj);
                }
            }
        }
        
        /// <summary>
        /// The whole string must hold one document whose root matches what XmlSerializer expects
        /// for T.
        /// </summary>
        public static T XMLDeserializeString<T>(string s)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(s))
                return (T)xmlSerializer.Deserialize(sr);
        }

        /// <summary>
        /// This StreamReader constructor still detects a byte order mark, so encoding only applies
        /// when the stream has none. Disposing the reader closes s.
        /// </summary>
        public static T XMLDeserializeStream<T>(Stream s, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StreamReader sr = new StreamReader(s, encoding))
                return (T)xmlSerializer.Deserialize(sr);

        }

        /// <summary>
        /// As with the stream overload, a byte order mark in the file overrides encoding.
        /// </summary>
        public static T XMLDeserializeFile<T>(string path, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StreamReader sr = new StreamReader(path, encoding))
                return (T)xmlSerializer.Deserialize(sr);
        }

    }

    /// <summary>
    /// Names the root element "dictionary" when the dictionary is serialized as the top-level
    /// object.
    /// </summary>
    [XmlRoot("dictionary")]
    public class XmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // IsEmptyElement must be read before Read() moves past the start tag. An empty
            // <dictionary/> has no end tag, so returning here avoids consuming the parent's next
            // node.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass consumes one item. Entries already in the dictionary are kept, and a
            // repeated key makes Add throw.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so the loop test sees the next item start tag or
                // the wrapper's end tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader just after the dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The serializer writes the wrapper element itself, so only items are written here.
            // Each key and value carries its own root element, so string "a" mapped to int 1
            // becomes <item><key><string>a</string></key><value><int>1</int></value></item>.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

    }
}
