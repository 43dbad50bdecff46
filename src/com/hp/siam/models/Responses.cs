/*
 * Holds per-item results for get, put and exec requests and turns each set into a response
 * document. Callers fill a response object's public responses list, then call toXml with the
 * document code. toXml gives ResponseWriter.Write a callback that writes one element per item
 * inside the siam root, and returns the code it was given. For example, one get item with Name x,
 * Code 0 and Value 1 under OK yields <siam code="0"><get name="x" code="0" value="1" /></siam>.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace com.hp.siam.models
{
    public class SiamGetItemResponse
    {
        /// <summary>
        /// Code is a plain int, so the code attribute is written for every item, 0 included; the
        /// string fields are written only when non-null.
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Info { get; set; }
        public string InterpretAs { get; set; }
        /// <summary>
        /// A null Subcode boxes to null, so subcode is left out; any value, even 0, is written.
        /// </summary>
        public int? Subcode { get; set; }
        public string SubcodeInfo { get; set; }
    }

    public class SiamPutItemResponse
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        public int? Subcode { get; set; }
        public string SubcodeInfo { get; set; }
    }

    public class SiamExecResponseMethodItem
    {
        public int Code { get; set; }
        public string Method { get; set; }
        public string Info { get; set; }
    }

    /// <summary>
    /// Writes the response document &lt;siam code=".."&gt; with one element per item; an attribute is
    /// left out where the item has no value for it.
    /// </summary>
    internal static class ResponseWriter
    {
        internal static DocumentDispositionCode Write(DocumentDispositionCode code, out string xml, System.Action<XmlWriter> items)
        {
            StringBuilder sb = new StringBuilder();
            // Leaving out the declaration makes the text start directly with the siam element.
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
            using (XmlWriter w = XmlWriter.Create(sb, settings))
            {
                w.WriteStartElement("siam");
                // The code is written as its number, so Success and OK both appear as 0.
                w.WriteAttributeString("code", ((int)code).ToString());
                items(w);
                w.WriteEndElement();
            }
            // Read only after the using block has disposed the writer, since disposal flushes any
            // buffered output into the builder.
            xml = sb.ToString();
            // The same code is returned, so toXml callers can return it directly.
            return code;
        }

        internal static void Attribute(XmlWriter w, string name, object value)
        {
            // An empty string is not null and still yields an attribute with an empty value; the
            // writer escapes special characters in values.
            if (value != null)
            {
                w.WriteAttributeString(name, value.ToString());
            }
        }
    }

    public class SiamGetResponse
    {
        /// <summary>
        /// Items are written in list order; an empty list gives a siam element that carries only
        /// its code.
        /// </summary>
        public List<SiamGetItemResponse> responses = new List<SiamGetItemResponse>();

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return ResponseWriter.Write(code, out xml, w =>
            {
                foreach (SiamGetItemResponse r in responses)
                {
                    w.WriteStartElement("get");
                    ResponseWriter.Attribute(w, "name", r.Name);
                    ResponseWriter.Attribute(w, "code", r.Code);
                    ResponseWriter.Attribute(w, "value", r.Value);
                    ResponseWriter.Attribute(w, "info", r.Info);
                    ResponseWriter.Attribute(w, "interpretAs", r.InterpretAs);
                    ResponseWriter.Attribute(w, "subcode", r.Subcode);
                    ResponseWriter.Attribute(w, "subcodeInfo", r.SubcodeInfo);
                    w.WriteEndElement();
                }
            });
        }
    }

    public class SiamPutResponse
    {
        public List<SiamPutItemResponse> responses = new List<SiamPutItemResponse>();

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return ResponseWriter.Write(code, out xml, w =>
            {
                foreach (SiamPutItemResponse r in responses)
                {
                    w.WriteStartElement("put");
                    ResponseWriter.Attribute(w, "name", r.Name);
                    ResponseWriter.Attribute(w, "code", r.Code);
                    ResponseWriter.Attribute(w, "info", r.Info);
                    ResponseWriter.Attribute(w, "subcode", r.Subcode);
                    ResponseWriter.Attribute(w, "subcodeInfo", r.SubcodeInfo);
                    w.WriteEndElement();
                }
            });
        }
    }

    public class SiamExecResponse
    {
        public List<SiamExecResponseMethodItem> responses = new List<SiamExecResponseMethodItem>();

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            return ResponseWriter.Write(code, out xml, w =>
            {
                foreach (SiamExecResponseMethodItem r in responses)
                {
                    // Exec items carry only method, code and info.
                    w.WriteStartElement("exec");
                    ResponseWriter.Attribute(w, "method", r.Method);
                    ResponseWriter.Attribute(w, "code", r.Code);
                    ResponseWriter.Attribute(w, "info", r.Info);
                    w.WriteEndElement();
                }
            });
        }
    }
}
