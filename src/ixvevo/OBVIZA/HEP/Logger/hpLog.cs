/*
 * Level-filtered logger that fans each message out to a list of listeners, tagging it with the
 * time, the native thread id and the calling method found by walking the stack. Every public
 * logging method is marked Conditional("TRACE"), so its calls vanish from callers compiled without
 * that symbol. NoInlining keeps the frame layout that the caller lookup depends on. HpLogger
 * builds one shared hpLog with a file listener on first use and writes a startup banner to it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;      
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Text;
using System.Configuration.Install;
using System.Security.Principal;
using System.Management;
using com.hp.siam;
using ixvevo.OBVIZA.HEP.Bios;

namespace ixvevo.OBVIZA.HEP.Logger
{
    public class hpLog 
    {
        /// <summary>
        /// Stack depth of the caller that WriteLine reports: frame 0 is WriteLine, frame 1 the
        /// public logging method and frame 2 the code that called it, hence the default of 2.
        /// </summary>
        private int m_nStackLevel = 2;
        /// <summary>
        /// Public and mutable; WriteLine reads it on every call, and a listener receives a message
        /// only when the level is at or above its own threshold.
        /// </summary>
        public List<LogListener> Listeners = new List<LogListener>();

    

        /// <summary>
        /// Returns the native thread id from kernel32, which differs from the managed thread id.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// The level methods differ only in the Level they pass; the overloads that take objects
        /// run string.Format on value first.
        /// </summary>
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceIn(  string value)
        {
            WriteLine(Level.TraceIn, value);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceIn( string value, params object[] objects)
        {
            WriteLine(Level.TraceIn, value, objects);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceIn()
        {
            WriteLine(Level.TraceIn, "");
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceOut(string value)
        {
            WriteLine(Level.TraceOut, value);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceOut(string value, params object[] objects)
        {
            WriteLine(Level.TraceOut, value, objects);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void TraceOut()
        {
            WriteLine(Level.TraceOut, "");
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Verbose( string value)
        {
            WriteLine(Level.Verbose, value);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Verbose(string value, params object[] objects)
        {
            WriteLine(Level.Verbose, value, objects);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Information(string value)
        {
            WriteLine(Level.Information, value);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Information(string value, params object[] objects)
        {
            WriteLine(Level.Information, value, objects);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Warning(string value)
        {
            WriteLine(Level.Warning, value);
        }

        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Warning(string value, params object[] objects)
        {
            WriteLine(Level.Warning, value, objects);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Error(string value)
        {
            WriteLine(Level.Error, value);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Error(string value, params object[] objects)
        {
            WriteLine(Level.Error, value,objects);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Diag(string value)
        {
            WriteLine(Level.Diag, value);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Diag(string value,params object[] objects)
        {
            WriteLine(Level.Diag, value,objects);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Critical(string value)
        {
            WriteLine(Level.Critical, value);
        }
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Critical(string value, params object[] objects)
        {
            WriteLine(Level.Critical, value, objects);
        }

        /// <summary>
        /// Writes at Critical level: the friendly text, the exception message and its stack trace
        /// on separate lines. objects are format arguments for the combined text; with none given,
        /// the text is left unformatted.
        /// </summary>
        [Conditional("TRACE")]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Exception(System.Exception ex, string friendlyMessage = "HEP Exception", params object[] objects)
        {
            StringBuilder message = new StringBuilder();

            message.AppendLine(friendlyMessage);
            message.AppendLine(ex.Message);
            message.Append(ex.StackTrace);

            WriteLine(Level.Critical, message.ToString(), objects);

        }

        /// <summary>
        /// Accepts only 1 to 5; any other value returns false and leaves the current depth
        /// unchanged.
        /// </summary>
        public bool SetStackLevel(int nLevel)
        {
            bool bResult = false;
            if (nLevel > 0 && nLevel <= 5)
            {
                m_nStackLevel = nLevel; 
                bResult = true;
            }
            return bResult;
        }

        #region " Helpers "

        /// <summary>
        /// Gives C# keyword names for built-in types and wraps arrays, by-ref and pointer types
        /// recursively: Int32[] becomes "int[]" and a ref String parameter becomes "string&amp;".
        /// Other types, such as Decimal, fall back to FullName, giving "System.Decimal".
        /// </summary>
        static string FriendlyTypeName(Type type)
        {
            string result = null;
            if (type == null)
                throw new System.ArgumentNullException();

            if (type.IsArray)
                result = FriendlyTypeName(type.GetElementType()) + "[]";
            else if (type.IsByRef)
                result = FriendlyTypeName(type.GetElementType()) + "&";
            else if (type.IsPointer)
                result = FriendlyTypeName(type.GetElementType()) + "*";
            else
            {
                if (type == typeof(void)) result = "void";
                else if (type == typeof(string)) result = "string";
                else if (type == typeof(char)) result = "char";
                else if (type == typeof(bool)) result = "bool";
                else if (type == typeof(sbyte)) result = "sbyte";
                else if (type == typeof(Int16)) result = "short";
                else if (type == typeof(Int32)) result = "int";
                else if (type == typeof(Int64)) result = "long";
                else if (type == typeof(Byte)) result = "byte";
                else if (type == typeof(UInt16)) result = "ushort";
                else if (type == typeof(UInt32)) result = "uint";
                else if (type == typeof(UInt64)) result = "ulong";
                else if (type == typeof(IntPtr)) result = "IntPtr";
                else if (type == typeof(UIntPtr)) result = "UIntPtr";
                else if (type == typeof(float)) result = "float";
                else if (type == typeof(double)) result = "double";
                else if (type == typeof(object)) result = "object";
                else
                    result = type.FullName;
            }
            return result;
        }

        /// <summary>
        /// Joins parameter type names with commas and no spaces, e.g. (int, string[]) gives
        /// "int,string[]"; an empty array gives an empty string.
        /// </summary>
        static string FriendlyArgumentList(System.Reflection.ParameterInfo[] args)
        {
            string result = string.Empty;

            if (args == null)
                throw new System.ArgumentNullException();

            foreach (System.Reflection.ParameterInfo pi in args)
            {
                if (result.Length > 0)
                    result += ",";

                result += FriendlyTypeName(pi.ParameterType);
            }

            return result;
        }

        /// <summary>
        /// Returns "ret(args)" for ordinary methods and null for constructors, since only
        /// MethodInfo has a return type; when concatenated into the tag, null shows up as empty
        /// braces.
        /// </summary>
        static string MethodSignature(System.Reflection.MethodBase methodBase)
        {
            string result = null;

            if (methodBase == null)
                throw new System.ArgumentNullException();

            if (methodBase is System.Reflection.MethodInfo)
                result = FriendlyTypeName((methodBase as System.Reflection.MethodInfo).ReturnType) + "(" + FriendlyArgumentList(methodBase.GetParameters()) + ")";

            return result;
        }

        #endregion " Helpers "

        #region " Methods "


        /// <summary>
        /// Synchronized locks on this instance, so concurrent callers write one at a time and
        /// listeners see whole messages in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization | MethodImplOptions.Synchronized)]
        private void WriteLine(Level level, string value, params  object[] objects)
        {
            // Go through all listeners to check if we need to call their WriteLine functions.
            // We have to get the method here because we cannot tell in the listeners.
            bool bNeeded = false;
            // This first pass only asks whether any listener wants this level, so formatting and
            // the costly stack walk are skipped when none does.
            foreach (LogListener listener in Listeners)
            {
                // Check if level is right for logging
                if (level >= listener.level)
                {
                    bNeeded = true;
                    break;
                }
            }

            if (bNeeded)
            {
                try
                {
                    // Formatting happens only when arguments were given, so a plain message
                    // containing braces is passed through unchanged.
                    if (objects != null && objects.Length > 0)
                        value = string.Format(value, objects);
                }
                catch
                {
                    // A format failure never reaches the caller; the unformatted template is kept
                    // behind a marker instead.
                    value = "*** MISMATCHED {}'s and args *** " + value;
                }

                string sMethod = "";
                DateTime CurrentDateTime = DateTime.Now; 
                int nCurrentThread = GetCurrentThreadId();
                // The stack is captured inside WriteLine, so frame indexes count from WriteLine
                // itself.
                StackTrace trace = new StackTrace(); // get call stack
                // The index below is clamped: with m_nStackLevel 2 and only two frames, frame 1 is
                // used instead of reading past the end.
                StackFrame[] stackFrames = trace.GetFrames(); // get method calls (frames)

                // get method name,class name, Assembly - nested
                MethodBase CallingMethod = stackFrames[(trace.FrameCount > m_nStackLevel) ? m_nStackLevel : trace.FrameCount - 1].GetMethod();
                sMethod = ((CallingMethod.ReflectedType.Name == null) ? string.Empty : CallingMethod.ReflectedType.Name) + "::" + CallingMethod.Name;
                // The assembly name is prefixed only when the caller lives outside the entry
                // assembly, giving tags like "[Lib]Type::Method{void(string)}".
                if (Assembly.GetEntryAssembly() != CallingMethod.ReflectedType.Assembly)
                {
                    sMethod = "[" + CallingMethod.ReflectedType.Assembly.GetName().Name + "]" + sMethod;
                }
                sMethod = sMethod + "{" + MethodSignature(CallingMethod) + "}";

                // Go through all listeners to call their WriteLine functions
                foreach (LogListener listener in Listeners)
                {
                    // Check if level is right for logging
                    if (level >= listener.level)
                    {
                        // Each listener gets the same time, thread id and tag, all captured once
                        // above.
                        listener.WriteLine(level, CurrentDateTime, nCurrentThread, sMethod, value);
                    }
                }
            }
        }
        #endregion " Methods "
    }


    /// <summary>
    /// Holds the shared hpLog used by EventLogger; its static constructor runs on first access to
    /// Log, so the file listener is in place before any message is written.
    /// </summary>
    internal static class HpLogger
    {
        static HpLogger()
        {
            InitializeLogging();
            LogStartupInfo();
        }

        public static hpLog Log { get; private set; }

        static void InitializeLogging()
        {
            Log = new hpLog();
            // Adds a single file listener with an Information threshold; WriteLine drops messages
            // whose level sorts below it.
            Log.Listeners.Add(new LogListenerFile(Level.Information, "HP Core WMI Provider", "MinLogLevel", "com.hp.dfm.provider.core.log", "MaxLogSize"));
        }

        /// <summary>
        /// The banner is written once per process, framed by dash lines, and lists the assembly
        /// location, versions and file timestamp to identify the running build in the log.
        /// </summary>
        static void LogStartupInfo()
        {
            System.Reflection.Assembly _iAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Log.Information("---------------------------------------------------------------------------------------------------");
            Log.Information("Assembly Location  : {0}", _iAssembly.Location);
            Log.Information("Assembly Version   : {0}", _iAssembly.GetName().Version);
            Log.Information("File Version       : {0}", System.Diagnostics.FileVersionInfo.GetVersionInfo(_iAssembly.Location).FileVersion);
            // LastWriteTime is in local time.
            Log.Information("Assembly Timestamp : {0}", new System.IO.FileInfo(_iAssembly.Location).LastWriteTime);
            Log.Information("---------------------------------------------------------------------------------------------------");
        }
    }
}
