/*
 * Applies an XSLT stylesheet, given as text, to an XML document, also given as text, and returns
 * the transformed output as a string. Any failure is caught and returned through ErrMsg, and the
 * output is then empty.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
 

namespace FTM.Research
{
    class XMLTransformer
    {
        public static string Transform(string XMLPage, string XSLStylesheet, out string ErrMsg) {
            string strOutput = "";
            ErrMsg = "";
            try
            {
                // Both readers have no XmlResolver, so external references in the input or the
                // stylesheet are not resolved.
                XPathDocument xmlDoc = new XPathDocument(new System.Xml.XmlTextReader(new StringReader(XMLPage)) { XmlResolver = null });
                XmlTextReader stylesheetReader = new XmlTextReader(new StringReader(XSLStylesheet));
                stylesheetReader.XmlResolver = null;
                XslCompiledTransform transformer = new XslCompiledTransform();
                transformer.Load(stylesheetReader);
                StringBuilder stringBuilder = new StringBuilder();
                TextWriter textWriter = new StringWriter(stringBuilder);
                // The null argument list means the stylesheet receives no parameters.
                transformer.Transform(xmlDoc, null, textWriter);
                strOutput = stringBuilder.ToString();
            }
            catch (Exception ex)
            {
                // Callers tell failure from empty output by checking whether ErrMsg is non-empty.
                ErrMsg = ex.Message;
            }
            return strOutput;
        }
    }
}
