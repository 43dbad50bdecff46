/*
 * Turns the text of a request document into a list of directive objects of one expected kind, plus
 * its rollback flag. The checks run in a fixed order: the XML must load, the root must be siam,
 * any rollback attribute must be a boolean, and each child element must match the requested
 * directive type. The first rule that is broken ends the call with Failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace com.hp.siam.models
{
    /// <summary>
    /// Decodes a request document:
    /// &lt;siam rollback="false"&gt;&lt;get name=".."/&gt;&lt;put name=".." value=".."&gt;&lt;beam name=".." value=".." auth=".."/&gt;&lt;/put&gt;&lt;exec method=".."&gt;&lt;param name=".." value=".."/&gt;&lt;/exec&gt;&lt;/siam&gt;
    /// </summary>
    public class DocumentParser
    {
        /// <summary>
        /// Returns OK with the directives of the asked type in document order and the rollback
        /// flag (false when absent); Failure for text that is not a request document or that holds
        /// a directive of another type.
        /// </summary>
        public DocumentDispositionCode DecodeRequestDirectives(string xmlDocument, out List<SiamDirective> directives, out bool rollback, SiamRequestDirectiveType type)
        {
            // Both out values are set before any check, so they are defined on every return path.
            // On Failure the list may already hold the directives read before the offending
            // element.
            directives = new List<SiamDirective>();
            rollback = false;

            XmlDocument doc = new XmlDocument();
            try
            {
                // A null input becomes an empty string, which LoadXml rejects as having no root
                // element, so null and empty text both end in Failure.
                doc.LoadXml(xmlDocument ?? "");
            }
            catch (XmlException ex)
            {
                State.logger.warning("Request is not an XML document: {0}", ex.Message);
                return DocumentDispositionCode.Failure;
            }

            XmlElement root = doc.DocumentElement;
            if (root.Name != "siam")
            {
                State.logger.warning("Request root element is '{0}', not 'siam'", root.Name);
                return DocumentDispositionCode.Failure;
            }
            // TryParse accepts true or false in any letter case; any other value that is present,
            // including an empty one, gives Failure.
            if (root.HasAttribute("rollback") && !bool.TryParse(root.GetAttribute("rollback"), out rollback))
            {
                State.logger.warning("Request rollback attribute is not a boolean");
                return DocumentDispositionCode.Failure;
            }

            // Lower-casing gives the same expected name whichever alias ToString picks, so GET and
            // get both compare against the element name get; element names are matched
            // case-sensitively, so a GET element in the document fails.
            string expected = type.ToString().ToLowerInvariant();
            foreach (XmlNode node in root.ChildNodes)
            {
                // Comments, whitespace and text between directives are not elements and are
                // skipped.
                XmlElement e = node as XmlElement;
                if (e == null)
                {
                    continue;
                }
                if (e.Name != expected)
                {
                    State.logger.warning("Directive '{0}' found in a {1} request", e.Name, expected);
                    return DocumentDispositionCode.Failure;
                }
                switch (type)
                {
                    case SiamRequestDirectiveType.GET:
                        // A missing attribute is read as an empty string, not null.
                        directives.Add(new SiamGet { Name = e.GetAttribute("name") });
                        break;
                    case SiamRequestDirectiveType.PUT:
                        SiamPut put = new SiamPut { Name = e.GetAttribute("name"), Value = e.GetAttribute("value") };
                        // GetElementsByTagName searches all descendants, so beam elements nested
                        // at any depth under this put are collected in document order.
                        foreach (XmlElement b in e.GetElementsByTagName("beam"))
                        {
                            put.BeamParams.Add(new BeamParam { Name = b.GetAttribute("name"), Value = b.GetAttribute("value"), AuthString = b.GetAttribute("auth") });
                        }
                        directives.Add(put);
                        break;
                    case SiamRequestDirectiveType.EXEC:
                        SiamExec exec = new SiamExec { Method = e.GetAttribute("method") };
                        foreach (XmlElement p in e.GetElementsByTagName("param"))
                        {
                            exec.Parameters.Add(new SiamExecParameter { Name = p.GetAttribute("name"), Value = p.GetAttribute("value") });
                        }
                        directives.Add(exec);
                        break;
                }
            }
            return DocumentDispositionCode.OK;
        }
    }
}
