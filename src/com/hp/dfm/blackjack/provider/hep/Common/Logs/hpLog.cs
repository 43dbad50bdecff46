/*
 * Routes log messages to a list of listeners, tagging each with a timestamp, the native thread id
 * and the calling method found on the stack. Each public level method forwards to the private
 * WriteLine. WriteLine formats the message, walks back m_nStackLevel frames to name the caller and
 * passes the line to every listener whose threshold the level meets. HpLogger holds the single
 * shared instance, created by its static constructor with one file listener at Information level,
 * and logs build details the first time Log is used. The level methods carry Conditional("TRACE"),
 * so calls compiled without the TRACE symbol are dropped entirely.
 */
using com.hp.dfm.blackjack.provider.hep.Common.Logs;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace com.hp.dfm.blackjack.provider.hep.Common.Logs
{
    /// <summary>
    /// Holds the listener list and the stack depth used to find callers; every level method funnels
    /// into one synchronized WriteLine.
    /// </summary>
    public class hpLog
    {
        /// <summary>
        /// NoInlining and NoOptimization keep this frame on the stack. With the default stack level
        /// of 2 the frames are WriteLine, this method, and then the real caller that gets logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceIn(string value)
        {
            WriteLine(Level.TraceIn, value);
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
            WriteLine(Level.TraceIn, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void TraceOut(string value)
        {
            WriteLine(Level.TraceOut, value);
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
            WriteLine(Level.TraceOut, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Verbose(string value)
        {
            WriteLine(Level.Verbose, value);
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
            WriteLine(Level.Information, value);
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
            WriteLine(Level.Warning, value);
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
            WriteLine(Level.Error, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Error(string value, params object[] objects)
        {
            WriteLine(Level.Error, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Diag(string value)
        {
            WriteLine(Level.Diag, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Diag(string value, params object[] objects)
        {
            WriteLine(Level.Diag, value, objects);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value)
        {
            WriteLine(Level.Critical, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Critical(string value, params object[] objects)
        {
            WriteLine(Level.Critical, value, objects);
        }

        /// <summary>
        /// Logs at Critical level in three parts: friendlyMessage, ex.Message and the stack trace.
        /// When objects are given, the whole text, exception message included, is used as the
        /// format string, so stray braces there produce the mismatch marker.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        [Conditional("TRACE")]
        public void Exception(System.Exception ex, string friendlyMessage = "HEP Exception", params object[] objects)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine(friendlyMessage);
            message.AppendLine(ex.Message);
            message.Append(ex.StackTrace);
            WriteLine(Level.Critical, message.ToString(), objects);
        }


        /// <summary>
        /// Accepts depths 1 to 5 only; other values return false and leave the current depth
        /// unchanged. Raise it when another wrapper frame sits between the caller and WriteLine.
        /// </summary>
        public bool SetStackLevel(int nLevel)
        {
            bool bRetCode = false;
            if (nLevel > 0 && nLevel <= 5)
            {
                m_nStackLevel = nLevel;
                bRetCode = true;
            }
            return bRetCode;
        }

        /// <summary>
        /// Gives C# keyword names for built-in types and recurses for array, by-ref and pointer
        /// types, so ref byte[] becomes byte[]&amp;. Any other type returns its FullName, for
        /// example System.Decimal for decimal. A null type throws.
        /// </summary>
        private static string FriendlyTypeName(Type type)
        {
            string retVal = null;

            if (type == null)
            {
                throw new ArgumentNullException();
            }
            else if (type.IsArray == true)
            {
                retVal = FriendlyTypeName(type.GetElementType()) + "[]";
            }
            else if (type.IsByRef == true)
            {
                retVal = FriendlyTypeName(type.GetElementType()) + "&";
            }
            else if (type.IsPointer == true)
            {
                retVal = FriendlyTypeName(type.GetElementType()) + "*";
            }
            else if (type == typeof(void))
            {
                retVal = "void";
            }
            else if (type == typeof(string))
            {
                retVal = "string";
            }
            else if (type == typeof(char))
            {
                retVal = "char";
            }
            else if (type == typeof(bool))
            {
                retVal = "bool";
            }
            else if (type == typeof(sbyte))
            {
                retVal = "sbyte";
            }
            else if (type == typeof(short))
            {
                retVal = "short";
            }
            else if (type == typeof(int))
            {
                retVal = "int";
            }
            else if (type == typeof(long))
            {
                retVal = "long";
            }
            else if (type == typeof(byte))
            {
                retVal = "byte";
            }
            else if (type == typeof(ushort))
            {
                retVal = "ushort";
            }
            else if (type == typeof(uint))
            {
                retVal = "uint";
            }
            else if (type == typeof(ulong))
            {
                retVal = "ulong";
            }
            else if (type == typeof(IntPtr))
            {
                retVal = "IntPtr";
            }
            else if (type == typeof(UIntPtr))
            {
                retVal = "UIntPtr";
            }
            else if (type == typeof(float))
            {
                retVal = "float";
            }
            else if (type == typeof(double))
            {
                retVal = "double";
            }
            else if (type == typeof(object))
            {
                retVal = "object";
            }
            else
            {
                retVal = type.FullName;
            }

            return retVal;
        }

        /// <summary>
        /// Joins parameter type names with commas and no spaces, for example byte[],int,byte[]; no
        /// parameters gives an empty string.
        /// </summary>
        private static string FriendlyArgumentList(ParameterInfo[] args)
        {
            string retVal = string.Empty;
            if (args == null)
            {
                throw new ArgumentNullException();
            }

            foreach (ParameterInfo arg in args)
            {
                if (retVal.Length > 0)
                {
                    retVal += ",";
                }
                retVal += FriendlyTypeName(arg.ParameterType);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the return type followed by the argument list, for example
        /// bool(byte[],int,byte[]). Constructors are not MethodInfo, so they give null and the
        /// caller tag ends in {}.
        /// </summary>
        private static string MethodSignature(MethodBase methodBase)
        {
            string retVal = null;

            if (methodBase == null)
            {
                throw new ArgumentNullException();
            }
            else if (methodBase is MethodInfo)
            {
                retVal = FriendlyTypeName((methodBase as MethodInfo).ReturnType) + "(" + FriendlyArgumentList(methodBase.GetParameters()) + ")";
            }

            return retVal;
        }


        /// <summary>
        /// Synchronized locks on this instance, so calls from different threads run one at a time
        /// through formatting and every listener write.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization | MethodImplOptions.Synchronized)]
        private void WriteLine(Level level, string value, params object[] objects)
        {
            // Skips formatting and the stack walk unless at least one listener's level is at or
            // below this message's level.
            bool bLogging = false;
            // early out if we are not writing to anything
            foreach (LogListener l in Listeners)
            {
                if (level >= l.level)
                {
                    bLogging = true;
                    break;
                }
            }

            // get info from the context - this is not neessary if the above failed
            if (bLogging == true)
            {
                try
                {
                    // Formats only when arguments are given, so a plain message containing braces
                    // passes through unchanged. A format failure keeps the raw text behind a
                    // marker.
                    if (objects != null && objects.Length > 0)
                        value = string.Format(value, objects);
                }
                catch
                {
                    value = "*** MISMATCHED {}'s and args *** " + value;
                }

                string strCaller = "";
                DateTime timeStamp = DateTime.Now;
                int threadId = GetCurrentThreadId();

                // get the calling method
                StackTrace trace = new StackTrace();
                // Uses frame m_nStackLevel, or the last frame when the stack is shorter; with 2
                // frames and level 2, frame 1 is taken.
                MethodBase methodBase = trace.GetFrame(trace.FrameCount > m_nStackLevel ? m_nStackLevel : trace.FrameCount - 1).GetMethod();
                strCaller = (methodBase.ReflectedType.Name != null ? methodBase.ReflectedType.Name : string.Empty) + "::" + methodBase.Name;

                // add the calling assembly for callers from elsewhere
                if (Assembly.GetEntryAssembly() != methodBase.ReflectedType.Assembly)
                {
                    strCaller = "[" + methodBase.ReflectedType.Assembly.GetName().Name + "]" + strCaller;
                }

                // The result looks like [Assembly]Class::Method{bool(byte[],int,byte[])}, with the
                // assembly part present only when added above.
                strCaller += "{" + MethodSignature(methodBase) + "}";

                foreach (LogListener l in Listeners)
                {
                    if (level >= l.level)
                    {
                        l.WriteLine(level, timeStamp, threadId, strCaller, value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the operating system thread id, which differs from the managed thread id.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// Public so listeners can be added; HpLogger adds the file listener here.
        /// </summary>
        public List<LogListener> Listeners = new List<LogListener>();
        private int m_nStackLevel = 2;
    }

    static class HpLogger
    {
        public static hpLog Log { get; private set; }

        /// <summary>
        /// Runs once, before Log is first read, so the listener exists before any message and the
        /// startup block is the first thing logged.
        /// </summary>
        static HpLogger()
        {
            InitializeLogging();
            LogStartupInfo();
        }


        private static void InitializeLogging()
        {
            // Set up MethodBase Tracing Logger
            Log = new hpLog();
            // The file name has no directory, so LogListenerFile puts it under %appdata%\hpqlog.
            // Its level and size policies are read from the HP HEP WMI Provider subkey.
            Log.Listeners.Add(new LogListenerFile(Level.Information, @"HP HEP WMI Provider", "MinLogLevel", "com.hp.dfm.provider.hep.log", "MaxLogSize"));
        }

        /// <summary>
        /// Logs common information useful for troubleshooting at application startup
        /// </summary>
        private static void LogStartupInfo()
        {
            // These lines use the Information level, so they reach the file only if the listener's
            // threshold admits Information.
            Assembly assembly = Assembly.GetExecutingAssembly();
            Log.Information("---------------------------------------------------------------------------------------------------");
            Log.Information("Assembly Location  : {0}", assembly.Location);
            Log.Information("Assembly Version   : {0}", assembly.GetName().Version);
            Log.Information("File Version       : {0}", FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
            Log.Information("Assembly Timestamp : {0}", new System.IO.FileInfo(assembly.Location).LastWriteTime);
            Log.Information("---------------------------------------------------------------------------------------------------");
        }
    }
}
