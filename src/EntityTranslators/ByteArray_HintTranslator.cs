/*
 * Serializes a HintType to UTF-8 XML bytes with no XML declaration. The XML is written to memory,
 * read back as text and re-encoded.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FTM.Research.EntityTranslators;

using FTM.Services;

class ByteArray_HintTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<HintType, byte[]>
{
    /// <summary>
    /// Built once and shared, since building an XmlSerializer is costly; the namespace argument
    /// becomes the default namespace of the root element.
    /// </summary>
    private static readonly XmlSerializer s_serializer = new(typeof(HintType), @"urn:service.familytreemaker.com/Search");
    protected override byte[] BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, HintType value)
    {
        var memoryStream = new MemoryStream();
        var xmlWriterSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
        var writer = XmlWriter.Create(memoryStream, xmlWriterSettings);

        s_serializer.Serialize(writer, value);

        // Flush pushes buffered output into the stream before it is rewound and read; without it
        // the text could be cut short.
        writer.Flush();
        memoryStream.Seek(0, SeekOrigin.Begin);
        var strReader = new StreamReader(memoryStream);
        var str = strReader.ReadToEnd();
        writer.Close();
        strReader.Close();

        // Encoding.UTF8.GetBytes adds no byte-order mark, so the bytes start with the root
        // element.
        return Encoding.UTF8.GetBytes(str);
    }

    protected override HintType OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, byte[] value)
    {
        throw new System.Exception("The method or operation is not implemented.");
    }
}
