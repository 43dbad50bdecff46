using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace PartA
{
    /// <summary>Shared by the part A tests (002, 003, 005, 008 library): temp folders, env vars, internal members.</summary>
    internal static class Env
    {
        /// <summary>
        /// Before any test runs: the loggers' files go to %appdata%\hpqlog, fixed on their first line, so appdata
        /// names a temp folder from the start (an unset variable would leave a literal %appdata% folder).
        /// </summary>
        [ModuleInitializer]
        internal static void SetAppData()
        {
            if (Environment.GetEnvironmentVariable("appdata") == null)
                Environment.SetEnvironmentVariable("appdata", TempDir());
        }

        public static readonly Assembly Providers = typeof(EasyCleanReportsProvider.Constants).Assembly;

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "parta-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Linux names are case-sensitive; the parts read all four spellings.</summary>
        public static void SetProgramData(string dir)
        {
            foreach (string name in new[] { "ProgramData", "PROGRAMDATA", "programdata" })
                Environment.SetEnvironmentVariable(name, dir);
        }

        /// <summary>A temp copy of a machine file under tests/, named by WMI_REPOSITORY (null: a machine with nothing on it).</summary>
        public static string Machine(string file, [CallerFilePath] string caller = "")
        {
            string path = null;
            if (file != null)
            {
                path = Path.Combine(TempDir(), file);
                File.Copy(Path.Combine(Path.GetDirectoryName(caller), file), path);
            }
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path ?? "/nonexistent/machine.xml");
            return path;
        }

        public static Type Type(string fullName) => Providers.GetType(fullName, true);

        /// <summary>Calls a member of an internal type; args keep out values.</summary>
        public static object Call(object target, string type, string method, params object[] args)
        {
            Type t = target?.GetType() ?? Type(type);
            try
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance))
                    if (m.Name == method && m.GetParameters().Length == args.Length && Fits(m.GetParameters(), args))
                        return m.Invoke(target, args);
                throw new MissingMethodException(t.FullName, method);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static bool Fits(ParameterInfo[] ps, object[] args)
        {
            for (int i = 0; i < ps.Length; i++)
            {
                Type p = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
                if (args[i] != null && !p.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }
    }
}
