/*
 * Provides a small logger. Each level method passes its text and arguments to one synchronized
 * WriteLine. WriteLine checks the level against each registered LogListener, formats the text,
 * finds the calling method from the stack, and passes level, time, thread id, caller and text to
 * every listener whose threshold the level meets. The ConditionalAttribute drops calls unless the
 * caller is compiled with TRACE, or with DEBUG for Diag. HpLogger builds one shared instance in
 * its static constructor, adds one file listener, and logs assembly details once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using com.hp.dfm.blackjack.provider.hep.Common.Logs;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Logs
{
    public class hpLog
    {
        /// <summary>
        /// Returns the native operating system thread id, not the managed thread id.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// Every public method calls WriteLine directly and is marked NoInlining, so the caller
        /// always sits exactly two frames above WriteLine. If one overload called another, that
        /// would add a frame and shift the reported caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn(string value)
        {
            WriteLine(Level.TraceIn, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn(string value, params object[] objects)
        {
            WriteLine(Level.TraceIn, value, objects);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn()
        {
            WriteLine(Level.TraceIn, "", new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut(string value)
        {
            WriteLine(Level.TraceOut, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut(string value, params object[] objects)
        {
            WriteLine(Level.TraceOut, value, objects);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut()
        {
            WriteLine(Level.TraceOut, "", new object[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Verbose(string value)
        {
            WriteLine(Level.Verbose, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Verbose(string value, params object[] objects)
        {
            WriteLine(Level.Verbose, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Information(string value)
        {
            WriteLine(Level.Information, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Information(string value, params object[] objects)
        {
            WriteLine(Level.Information, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Warning(string value)
        {
            WriteLine(Level.Warning, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Warning(string value, params object[] objects)
        {
            WriteLine(Level.Warning, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Error(string value)
        {
            WriteLine(Level.Error, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Error(string value, params object[] objects)
        {
            WriteLine(Level.Error, value, objects);
        }

        /// <summary>
        /// Diag depends on DEBUG rather than TRACE, so a build that defines only TRACE drops these
        /// calls while keeping the others.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("DEBUG")]
        public void Diag(string value)
        {
            WriteLine(Level.Diag, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("DEBUG")]
        public void Diag(string value, params object[] objects)
        {
            WriteLine(Level.Diag, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value)
        {
            WriteLine(Level.Critical, value, new object[0]);
        }
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value, params object[] objects)
        {
            WriteLine(Level.Critical, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Exception(Exception ex, string friendlyMessage = "HEP Exception", params object[] objects)
        {
            var sb = new StringBuilder();
            sb.AppendLine(friendlyMessage);
            sb.AppendLine(ex.Message);
            sb.Append(ex.StackTrace);

            WriteLine(Level.Critical, sb.ToString(), objects);
        }

        //  Set how many method calls to report on the stack.  default=2.
        public Boolean SetStackLevel(int nLevel)
        {
            Boolean ok = false;
            // Only 1 to 5 is accepted; any other value returns false and keeps the current level.
            // Level 1 would report the public log method itself, and 3 the caller's caller.
            if (nLevel > 0 && nLevel <= 5)
            {
                m_nStackLevel = nLevel;    //  some special cases may require more than 1.  Default=2.
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// A message is dropped without any formatting or stack walk when no listener's threshold
        /// is at or below its level.
        /// </summary>
        public List<LogListener> Listeners = new List<LogListener>();
        /// <summary>
        /// Frame index counted from WriteLine: 0 is WriteLine, 1 is the public log method, 2 is the
        /// code that called it.
        /// </summary>
        private int m_nStackLevel = 2;
        //  NOTE:  WriteLine is a misnomer.
        //  The out destination is whatever is chosen via the Listeners.
        //  The value parameter is the message to write.
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization | MethodImplOptions.Synchronized)]
        private void WriteLine(Level level, string value, params object[] objects)
        {
            // Synchronized holds a lock on this instance for the whole call, so lines from
            // different threads reach the listeners one at a time. This first pass only decides
            // whether any listener wants the level.
            Boolean logIt = false;
            foreach (LogListener listener in Listeners)
            {
                // Compares by Level enum value: a message passes when its level is at or above the
                // listener's threshold.
                if (level >= listener.level)
                {
                    logIt = true;
                    break;
                }
            }

            if (logIt == true)
            {
                try
                {
                    // Without arguments the text is used as is, so a literal "{0}" in a plain
                    // message is kept rather than failing.
                    if (objects != null && objects.Length > 0)
                    {
                        value = string.Format(value, objects);
                    }
                }
                catch
                {
                    // Any formatting failure, such as "{1}" with only one argument, keeps the raw
                    // text with a marker prefix instead of throwing to the caller.
                    value = "*** MISMATCHED {}'s and args *** " + value;
                }

                string methodName = "";

                //  Log preamble includes:
                //	Time
                //	Thread Id
                //	callers class and method
                DateTime now = DateTime.Now;
                var threadId = GetCurrentThreadId();

                //  Get the call stack
                var st = new StackTrace();
                // With the default level 2 and a normal stack, frame 2 is the caller of the log
                // method. On a stack of only 2 frames, the last frame (index 1) is used instead.
                var frame = st.GetFrame((st.FrameCount > m_nStackLevel ? m_nStackLevel : st.FrameCount - 1));
                var sm = frame.GetMethod();

                // Gives "Class::Method"; a "[AssemblyName]" prefix follows below when the method's
                // assembly is not the entry assembly.
                methodName = (sm.ReflectedType.Name != null ? sm.ReflectedType.Name : string.Empty) + "::" + sm.Name;

                //  From another assembly?
                if (Assembly.GetEntryAssembly() != sm.ReflectedType.Assembly)
                    methodName = "[" + sm.ReflectedType.Assembly.GetName().Name + "]" + methodName;

                // For example, a method int Foo(string, byte[]) ends up as
                // "Class::Foo{int(string,byte[])}". A constructor gets "{}" because
                // MethodSignature returns null for it.
                methodName += "{" + MethodSignature(sm) + "}";

                // Second pass: each listener whose threshold is met gets the line; listeners with
                // a higher threshold are skipped.
                foreach (LogListener listener in Listeners)
                {
                    if (level >= listener.level)
                    {
                        listener.WriteLine(level, now, threadId, methodName, value);
                    }
                }
            }
        }

        //  a few helper functions:
        //	FriendlyTypeName
        //	FriendlyArgumentList
        //	MethodSignature
        //
        private static string FriendlyTypeName(Type type)
        {
            string result = null;

            // Built-in types get their C# keyword. Arrays, by-ref and pointer types recurse on the
            // element type, so a ref int[] parameter becomes "int[]&". Any other type falls back
            // to FullName, for example System.DateTime; decimal is not listed, so it shows as
            // System.Decimal.
            if (type == null)
            {
                throw new ArgumentNullException();
            }

            if (type.IsArray)
            {
                result = FriendlyTypeName(type.GetElementType()) + "[]";
            }
            else if (type.IsByRef)
            {
                result = FriendlyTypeName(type.GetElementType()) + "&";
            }
            else if (type.IsPointer)
            {
                result = FriendlyTypeName(type.GetElementType()) + "*";
            }
            else if (type == typeof(void))
            {
                result = "void";
            }
            else if (type == typeof(string))
            {
                result = "string";
            }
            else if (type == typeof(char))
            {
                result = "char";
            }
            else if (type == typeof(bool))
            {
                result = "bool";
            }
            else if (type == typeof(SByte))
            {
                result = "sbyte";
            }
            else if (type == typeof(Int16))
            {
                result = "short";
            }
            else if (type == typeof(Int32))
            {
                result = "int";
            }
            else if (type == typeof(Int64))
            {
                result = "long";
            }
            else if (type == typeof(Byte))
            {
                result = "byte";
            }
            else if (type == typeof(UInt16))
            {
                result = "ushort";
            }
            else if (type == typeof(UInt32))
            {
                result = "uint";
            }
            else if (type == typeof(UInt64))
            {
                result = "ulong";
            }
            else if (type == typeof(System.IntPtr))
            {
                result = "IntPtr";
            }
            else if (type == typeof(System.UIntPtr))
            {
                result = "UIntPtr";
            }
            else if (type == typeof(float))
            {
                result = "float";
            }
            else if (type == typeof(double))
            {
                result = "double";
            }
            else if (type == typeof(object))
            {
                result = "object";
            }
            else
            {
                result = type.FullName;
            }

            return result;
        }

        private static string FriendlyArgumentList(ParameterInfo[] args)
        {
            string result = string.Empty;

            if (args == null)
            {
                throw new ArgumentNullException();
            }

            // Joins the names with commas and no spaces; a method without parameters gives an
            // empty string.
            foreach (var param in args)
            {
                if (result.Length > 0)
                {
                    result = result + ",";
                }
                result = result + FriendlyTypeName(param.ParameterType);
            }

            return result;
        }

        private static string MethodSignature(MethodBase methodBase)
        {
            string result = null;

            if (methodBase == null)
            {
                throw new ArgumentNullException();
            }

            // Only a MethodInfo has a return type, so constructors and other MethodBase kinds give
            // null.
            if (methodBase is MethodInfo)
            {
                result = FriendlyTypeName((methodBase as MethodInfo).ReturnType) + "(" + FriendlyArgumentList(methodBase.GetParameters()) + ")";
            }
            return result;
        }
    }

    /// <summary>
    /// Owns the single hpLog instance for this provider. The static constructor runs once, before
    /// the first use of Log.
    /// </summary>
    internal static class HpLogger
    {
        static HpLogger()
        {
            // InitializeLogging must run first, because LogStartupInfo writes through Log.
            InitializeLogging();
            LogStartupInfo();
        }

        /// <summary>
        /// The setter is private, so only InitializeLogging assigns the shared instance.
        /// </summary>
        public static hpLog Log { get; private set; }

        private static void InitializeLogging()
        {
            Log = new hpLog();
            Log.Listeners.Add(new LogListenerFile(Level.Information, "HP CPR WMI Provider", "MinLogLevel", "com.hp.dfm.provider.cpr.log",
                "MaxLogSize"));
        }

        private static void LogStartupInfo()
        {
            // GetExecutingAssembly is the assembly that holds this code, which may differ from the
            // entry assembly that WriteLine compares against.
            var assembly = Assembly.GetExecutingAssembly();
            Log.Information("---------------------------------------------------------------------------------------------------");
            // These lines use the format overload, so the location and versions are filled in
            // through string.Format. WriteLine reports LogStartupInfo as their caller.
            Log.Information("Assembly Location  : {0}", assembly.Location);
            Log.Information("Assembly Version   : {0}", assembly.GetName().Version);
            Log.Information("File Version       : {0}", System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
            Log.Information("Assembly Timestamp : {0}", new System.IO.FileInfo(assembly.Location).LastWriteTime);
            Log.Information("---------------------------------------------------------------------------------------------------");
        }
    }
}
