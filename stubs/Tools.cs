// Stand-in for the DTM framework's small libraries: Tools.Xml (XML readers and writers) and
// GUIDeviceLibrary.SafetyPopup (the safety messages holder).
using System.IO;
using System.Text;
using System.Xml;
using ArchitectureLayer.Architecture;

namespace Tools.Xml
{
    public static class Reading
    {
        public static XmlReader CreateXmlReaderFromFile(FilesManager filesManager, string path, bool ignoreComments, bool ignoreWhitespace)
        {
            return XmlReader.Create(filesManager.OpenRead(path), new XmlReaderSettings { IgnoreComments = ignoreComments, IgnoreWhitespace = ignoreWhitespace, CloseInput = true });
        }
    }

    public static class Writing
    {
        public static XmlWriter CreateXmlWriter(bool omitXmlDeclaration, bool indent, StringBuilder buffer)
        {
            return XmlWriter.Create(buffer, new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = indent });
        }

        public static void StartBuffer(XmlWriter writer, string rootName) { writer.WriteStartElement(rootName); }

        public static void CloseBuffer(XmlWriter writer)
        {
            writer.WriteEndElement();
            writer.Close();
        }
    }
}

namespace GUIDeviceLibrary.SafetyPopup
{
    public class SafetyMessages
    {
    }
}
