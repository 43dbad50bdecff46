using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    /// <summary>Shared by the tests: temp folders, env vars, internal members.</summary>
    internal static class Env
    {
        /// <summary>Before any test: the loggers fix %appdata%\hpqlog on their first line, so appdata names a temp folder.</summary>
        [ModuleInitializer]
        internal static void SetAppData()
        {
            if (Environment.GetEnvironmentVariable("appdata") == null)
                Environment.SetEnvironmentVariable("appdata", TempDir());
        }

        public static readonly Assembly Providers = typeof(EasyCleanReportsProvider.Constants).Assembly;

        public static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Linux names are case-sensitive; the parts read all three spellings of ProgramData.</summary>
        public static void SetProgramData(string dir)
        {
            foreach (string name in new[] { "ProgramData", "PROGRAMDATA", "programdata" })
                Environment.SetEnvironmentVariable(name, dir);
        }

        /// <summary>A temp copy of a machine file under tests/ named by WMI_REPOSITORY; null: a machine with nothing on it.</summary>
        public static string Machine(string file, [CallerFilePath] string caller = "")
        {
            string path = Path.Combine(TempDir(), file ?? "absent.xml");
            if (file != null)
                File.Copy(Path.Combine(Path.GetDirectoryName(caller), file), path);
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);
            return path;
        }

        /// <summary>The items of a response document, in order.</summary>
        public static List<XElement> Items(string xml) => XElement.Parse(xml).Elements().ToList();

        /// <summary>What the stand-in recorded as reaching the device for HEP command type <paramref name="type"/> (null: nothing).</summary>
        public static XElement Received(string machine, uint type) => XDocument.Load(machine).Descendants("bioscall")
            .FirstOrDefault(c => Number(c.Attribute("command")) == 0x20010 && Number(c.Attribute("commandType")) == type)?.Element("received");

        private static uint Number(XAttribute a) => a.Value.StartsWith("0x") ? Convert.ToUInt32(a.Value, 16) : uint.Parse(a.Value);

        public static Type Type(string fullName) => Providers.GetType(fullName, true);

        /// <summary>Calls the member of an internal type with that name and argument count; args keep out values.</summary>
        public static object Call(object target, string type, string method, params object[] args)
        {
            MethodInfo m = (target?.GetType() ?? Type(type)).GetMethods().First(x => x.Name == method && x.GetParameters().Length == args.Length);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }
}
