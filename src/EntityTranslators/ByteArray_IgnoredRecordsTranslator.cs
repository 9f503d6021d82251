/*
 * Serializes an IgnoredRecordsType to UTF-8 XML bytes with no XML declaration. It uses the same
 * steps as the hint serializer: write, read back, re-encode. Unlike that serializer, it sets no
 * namespace of its own.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FTM.Research.EntityTranslators;

class ByteArray_IgnoredRecordsTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<IgnoredRecordsType, byte[]>
{
    /// <summary>
    /// Shared instance with no namespace override, so the type's own serialization attributes
    /// decide the root namespace.
    /// </summary>
    private static readonly XmlSerializer s_serializer = new(typeof(IgnoredRecordsType));
    protected override byte[] BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, IgnoredRecordsType value)
    {
        var memoryStream = new MemoryStream();
        var xmlWriterSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
        var writer = XmlWriter.Create(memoryStream, xmlWriterSettings);

        s_serializer.Serialize(writer, value);

        // Flushing before the rewind makes sure all serialized text is in the stream when it is
        // read.
        writer.Flush();
        memoryStream.Seek(0, SeekOrigin.Begin);
        var strReader = new StreamReader(memoryStream);
        var str = strReader.ReadToEnd();
        writer.Close();
        strReader.Close();

        // The returned bytes carry no byte-order mark.
        return Encoding.UTF8.GetBytes(str);
    }

    protected override IgnoredRecordsType OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, byte[] value)
    {
        throw new System.Exception("The method or operation is not implemented.");
    }
}
