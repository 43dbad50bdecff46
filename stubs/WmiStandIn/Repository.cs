// Stand-in for the Windows WMI service and the firmware's WMI classes: reads the XML machine file
// named by the environment variable WMI_REPOSITORY on every operation (no caching) and writes
// method results back into it. Unset variable or missing file: a machine with nothing on it.
// The file format is described at the top of machine.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace System.Management
{
    internal static class Repository
    {
        /// <summary>
        /// Only SELECT * FROM one class, with at most one WHERE property = 'literal' test, is
        /// accepted here. Any other WQL, such as property lists, AND/OR, other operators,
        /// double-quoted literals or ASSOCIATORS OF, throws InvalidQuery in this stub, although WMI
        /// accepts them.
        /// </summary>
        private static readonly Regex s_query = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly int[] s_biosIntSizes = { 0, 4, 128, 1024, 4096 };

        #region File

        private static XDocument Load()
        {
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            // With the variable unset or the file missing, the machine has no namespaces, so every
            // lookup, including root\cimv2, throws InvalidNamespace. A real Windows machine always
            // has root\cimv2.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new XDocument(new XElement("machine"));
            }
            return XDocument.Load(path, LoadOptions.PreserveWhitespace);
        }

        private static void Save(XDocument doc)
        {
            string path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path))
            {
                return; // nowhere to keep it: the empty machine forgets
            }
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = doc.Declaration == null,
                NewLineHandling = NewLineHandling.None,
            };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    doc.Save(writer);
                }
                // XmlWriter writes empty elements as <x />; keep the file's hand-written <x/> form.
                string text = Regex.Replace(Encoding.UTF8.GetString(stream.ToArray()), @"(<[A-Za-z_][^<>]*?) />", "$1/>");
                File.WriteAllText(path, text, new UTF8Encoding(false));
            }
        }

        /// <summary>Adds a child element indented one step below its parent, keeping the file readable.</summary>
        private static void AddChild(XElement parent, XElement child)
        {
            string indent = "";
            var before = parent.PreviousNode as XText;
            if (before != null && before.Value.Contains("\n"))
            {
                indent = before.Value.Substring(before.Value.LastIndexOf('\n') + 1);
            }
            XElement last = parent.Elements().LastOrDefault();
            if (last == null)
            {
                parent.Add(new XText("\n" + indent + "  "), child, new XText("\n" + indent));
            }
            else
            {
                last.AddAfterSelf(new XText("\n" + indent + "  "), child);
            }
        }

        #endregion

        #region Namespaces and classes

        /// <summary>root\WMI, \\.\root\wmi and \\localhost\ROOT\WMI all name the same namespace.</summary>
        private static string NormalizeNamespace(string path)
        {
            string ns = (path ?? "").Trim();
            if (ns.StartsWith(@"\\"))
            {
                int end = ns.IndexOf('\\', 2);
                string server = end < 0 ? ns.Substring(2) : ns.Substring(2, end - 2);
                // Only "." and localhost are treated as this machine. Any other server is never
                // contacted, unlike WMI, which connects to it. The prefix stays in the name:
                // \\host\root\wmi becomes host\root\wmi, which matches no namespace unless the
                // file spells it that way.
                if (server == "." || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase))
                {
                    ns = end < 0 ? "" : ns.Substring(end + 1);
                }
            }
            return ns.Trim('\\');
        }

        private static XElement FindNamespace(XDocument doc, string path)
        {
            string ns = NormalizeNamespace(path);
            XElement found = doc.Root.Elements("namespace").FirstOrDefault(
                e => string.Equals(NormalizeNamespace((string)e.Attribute("name")), ns, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new ManagementException(ManagementStatus.InvalidNamespace, "Invalid namespace ");
            }
            return found;
        }

        private static XElement FindClass(XElement ns, string className)
        {
            return ns.Elements("class").FirstOrDefault(
                e => string.Equals((string)e.Attribute("name"), className, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The class and its superclasses, most derived first, with their names as the file spells them.</summary>
        private static List<XElement> ClassChain(XElement ns, string className)
        {
            var chain = new List<XElement>();
            XElement cls = FindClass(ns, className);
            while (cls != null && !chain.Contains(cls))
            {
                chain.Add(cls);
                string super = (string)cls.Attribute("superclass");
                cls = string.IsNullOrEmpty(super) ? null : FindClass(ns, super);
            }
            return chain;
        }

        private static List<XElement> RequireClassChain(XElement ns, string className)
        {
            List<XElement> chain = ClassChain(ns, className);
            if (chain.Count == 0)
            {
                throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class ");
            }
            return chain;
        }

        private static bool IsA(XElement ns, string className, string baseName)
        {
            return ClassChain(ns, className).Any(
                c => string.Equals((string)c.Attribute("name"), baseName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Objects

        private static object ParseValue(XElement property)
        {
            string type = ((string)property.Attribute("type") ?? "string").ToLowerInvariant();
            string text = property.Value;
            if (property.Attribute("null") != null && (bool)property.Attribute("null"))
            {
                return null;
            }
            switch (type)
            {
                case "string": return text;
                case "uint8": return byte.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "uint32": return uint.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "sint32": return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "boolean": return bool.Parse(text.Trim());
                case "uint8[]": return Convert.FromBase64String(text.Trim());
                default: throw new ManagementException(ManagementStatus.Failed, "Unknown property type '" + type + "' in the machine file");
            }
        }

        /// <summary>Builds the object from its class chain's declared properties, then the instance's values.</summary>
        private static void Fill(ManagementBaseObject obj, List<XElement> chain, XElement instance)
        {
            obj.m_properties.Clear();
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                foreach (XElement p in chain[i].Elements("property"))
                {
                    obj.m_properties[(string)p.Attribute("name")] = p.IsEmpty ? null : ParseValue(p);
                }
            }
            if (instance != null)
            {
                foreach (XElement p in instance.Elements("property"))
                {
                    obj.m_properties[(string)p.Attribute("name")] = ParseValue(p);
                }
            }
        }

        private static ManagementObject MakeObject(XElement ns, List<XElement> chain, XElement instance, int index)
        {
            var obj = new ManagementObject((string)ns.Attribute("name"), (string)chain[0].Attribute("name"),
                chain.Select(c => (string)c.Attribute("name")).ToList());
            Fill(obj, chain, instance);
            obj.InstanceIndex = index;
            return obj;
        }

        private static bool Matches(XElement property, string literal)
        {
            object value = ParseValue(property);
            if (value == null)
            {
                return false;
            }
            return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), literal, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>SELECT * FROM class [WHERE property = 'value'], subclasses' instances included.</summary>
        public static List<ManagementObject> Query(string namespacePath, string queryText)
        {
            Match m = s_query.Match(queryText ?? "");
            if (!m.Success)
            {
                throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query ");
            }
            string className = m.Groups[1].Value;
            string whereName = m.Groups[2].Success ? m.Groups[2].Value : null;
            string literal = m.Groups[3].Value;
            // WQL literals escape a quote or backslash with a backslash: a\'b means a'b, a\\b means a\b.
            literal = Regex.Replace(literal, @"\\(.)", "$1", RegexOptions.Singleline);

            XDocument doc = Load();
            XElement ns = FindNamespace(doc, namespacePath);
            RequireClassChain(ns, className);

            var result = new List<ManagementObject>();
            int index = -1;
            foreach (XElement instance in ns.Elements("instance"))
            {
                index++;
                string instClass = (string)instance.Attribute("class");
                if (!IsA(ns, instClass, className))
                {
                    continue;
                }
                if (whereName != null)
                {
                    XElement p = instance.Elements("property").FirstOrDefault(
                        e => string.Equals((string)e.Attribute("name"), whereName, StringComparison.OrdinalIgnoreCase));
                    if (p == null || !Matches(p, literal))
                    {
                        continue;
                    }
                }
                result.Add(MakeObject(ns, ClassChain(ns, instClass), instance, index));
            }
            return result;
        }

        public static void Refresh(ManagementObject obj)
        {
            XDocument doc = Load();
            XElement ns = FindNamespace(doc, obj.NamespacePath);
            // The instance is found again by its position among the namespace's instances, not by
            // its key as in WMI. Adding or removing an earlier instance in the file after the
            // query makes Get throw NotFound, or read a different instance of the same class.
            XElement instance = ns.Elements("instance").ElementAtOrDefault(obj.InstanceIndex);
            if (instance == null || !string.Equals((string)instance.Attribute("class"), obj.ClassName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException(ManagementStatus.NotFound, "Not found ");
            }
            Fill(obj, RequireClassChain(ns, obj.ClassName), instance);
        }

        public static ManagementObject CreateInstance(string namespacePath, string className)
        {
            XDocument doc = Load();
            XElement ns = FindNamespace(doc, namespacePath);
            List<XElement> chain = ClassChain(ns, className);
            if (chain.Count == 0)
            {
                throw new ManagementException(ManagementStatus.NotFound, "Not found ");
            }
            return MakeObject(ns, chain, null, -1);
        }

        #endregion

        #region Methods

        private static int BiosIntSize(ManagementBaseObject target, string methodName)
        {
            int size;
            if (target.IsA("hpqBIntM") && methodName != null && methodName.StartsWith("hpqBIOSInt", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(methodName.Substring("hpqBIOSInt".Length), NumberStyles.None, CultureInfo.InvariantCulture, out size)
                && s_biosIntSizes.Contains(size))
            {
                return size;
            }
            return -1;
        }

        private static bool IsSetBiosSetting(ManagementBaseObject target, string methodName)
        {
            return target.IsA("HPBIOS_BIOSSettingInterface") && string.Equals(methodName, "SetBIOSSetting", StringComparison.OrdinalIgnoreCase);
        }

        private static ManagementBaseObject Parameters(ManagementBaseObject target, params string[] names)
        {
            var p = new ManagementBaseObject(target.NamespacePath, "__PARAMETERS", null);
            foreach (string name in names)
            {
                p.m_properties[name] = null;
            }
            return p;
        }

        public static ManagementBaseObject GetMethodParameters(ManagementObject target, string methodName)
        {
            if (BiosIntSize(target, methodName) >= 0)
            {
                return Parameters(target, "InData");
            }
            if (IsSetBiosSetting(target, methodName))
            {
                return Parameters(target, "Name", "Value", "Password");
            }
            // Only these two HP methods exist in this stub. Any other method, on any class, throws
            // InvalidMethod, whereas WMI serves every method that the class schema declares.
            throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method ");
        }

        public static ManagementBaseObject InvokeMethod(ManagementObject target, string methodName, ManagementBaseObject inParams)
        {
            int size = BiosIntSize(target, methodName);
            if (size >= 0)
            {
                return BiosInt(target, size, inParams);
            }
            if (IsSetBiosSetting(target, methodName))
            {
                return SetBiosSetting(target, inParams);
            }
            throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method ");
        }

        /// <summary>An attribute's number, decimal or 0x-prefixed hex; null when absent.</summary>
        private static uint? Number(XAttribute a)
        {
            if (a == null)
            {
                return null;
            }
            string s = a.Value.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(s, CultureInfo.InvariantCulture);
        }

        private static object Param(ManagementBaseObject inParams, string name)
        {
            object value;
            return inParams != null && inParams.m_properties.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// hpqBIntM.hpqBIOSInt{size}: answers with the return code and data the file keeps for the
        /// request's Command and CommandType (0 and zeros where it keeps none), and records the
        /// request's Sign, Size and hpqBData there as what reached the device.
        /// </summary>
        private static ManagementBaseObject BiosInt(ManagementObject target, int size, ManagementBaseObject inParams)
        {
            var inData = Param(inParams, "InData") as ManagementBaseObject;
            if (inData == null)
            {
                throw new ManagementException(ManagementStatus.InvalidParameter, "Invalid parameter ");
            }
            uint command = Convert.ToUInt32(Param(inData, "Command") ?? 0u);
            uint commandType = Convert.ToUInt32(Param(inData, "CommandType") ?? 0u);
            object sizeIn = Param(inData, "Size");
            var sign = Param(inData, "Sign") as byte[];
            var data = Param(inData, "hpqBData") as byte[];

            XDocument doc = Load();
            XElement ns = FindNamespace(doc, target.NamespacePath);
            XElement call = ns.Elements("bioscall").FirstOrDefault(
                e => Number(e.Attribute("command")) == command && (Number(e.Attribute("commandType")) ?? 0) == commandType);

            uint returnCode = call == null ? 0 : (Number(call.Attribute("returnCode")) ?? 0);
            byte[] kept = call == null || call.Element("data") == null ? new byte[0] : Convert.FromBase64String(call.Element("data").Value.Trim());
            byte[] outBytes = new byte[size];
            Array.Copy(kept, outBytes, Math.Min(kept.Length, size));

            if (call == null)
            {
                call = new XElement("bioscall", new XAttribute("command", command), new XAttribute("commandType", commandType));
                AddChild(ns, call);
            }
            var received = new XElement("received",
                new XAttribute("sign", Convert.ToBase64String(sign ?? new byte[0])),
                new XAttribute("size", Convert.ToString(sizeIn ?? 0, CultureInfo.InvariantCulture)),
                Convert.ToBase64String(data ?? new byte[0]));
            XElement old = call.Element("received");
            if (old != null)
            {
                old.ReplaceWith(received);
            }
            else
            {
                AddChild(call, received);
            }
            Save(doc);

            var outData = new ManagementBaseObject(target.NamespacePath, "hpqBDataOut" + size, null);
            outData.m_properties["Sign"] = sign;
            outData.m_properties["rwReturnCode"] = returnCode;
            if (size > 0)
            {
                outData.m_properties["Data"] = outBytes;
            }
            var result = Parameters(target);
            result.m_properties["OutData"] = outData;
            return result;
        }

        /// <summary>
        /// HPBIOS_BIOSSettingInterface.SetBIOSSetting: Return 1 when no HP_BIOSSetting instance of
        /// the namespace has the Name; else stores the value (CurrentValue of an enumeration, IsSet
        /// of a password: 0 when it is empty after its &lt;utf-16/&gt; tag, Value otherwise) and
        /// returns 0. The password is not checked.
        /// </summary>
        private static ManagementBaseObject SetBiosSetting(ManagementObject target, ManagementBaseObject inParams)
        {
            string name = Param(inParams, "Name") as string;
            string value = Param(inParams, "Value") as string ?? "";

            XDocument doc = Load();
            XElement ns = FindNamespace(doc, target.NamespacePath);
            XElement setting = ns.Elements("instance").FirstOrDefault(
                i => IsA(ns, (string)i.Attribute("class"), "HP_BIOSSetting")
                     && i.Elements("property").Any(p => string.Equals((string)p.Attribute("name"), "Name", StringComparison.OrdinalIgnoreCase)
                                                        && string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase)));
            var result = Parameters(target);
            if (setting == null)
            {
                result.m_properties["Return"] = 1u;
                return result;
            }

            string settingClass = (string)setting.Attribute("class");
            string property = "Value", type = "string", text = value;
            if (IsA(ns, settingClass, "HPBIOS_BIOSEnumeration"))
            {
                property = "CurrentValue";
            }
            else if (IsA(ns, settingClass, "HPBIOS_BIOSPassword"))
            {
                property = "IsSet";
                type = "sint32";
                text = (value.StartsWith("<utf-16/>") ? value.Substring("<utf-16/>".Length) : value).Length > 0 ? "1" : "0";
            }
            XElement p0 = setting.Elements("property").FirstOrDefault(
                p => string.Equals((string)p.Attribute("name"), property, StringComparison.OrdinalIgnoreCase));
            if (p0 == null)
            {
                AddChild(setting, new XElement("property", new XAttribute("name", property), new XAttribute("type", type), text));
            }
            else
            {
                p0.Value = text;
            }
            Save(doc);
            result.m_properties["Return"] = 0u;
            return result;
        }

        #endregion
    }
}
