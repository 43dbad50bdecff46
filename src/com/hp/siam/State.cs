using System;
using Microsoft.Win32;
using com.hp.siam.models;
using Serilog;

namespace com.hp.siam
{
    /// <summary>
    /// Process-wide state shared by the providers: the logger, the provider registration and the
    /// managed mode. Registration and managed mode are kept in the registry under
    /// HKLM\SOFTWARE\HP\SIAM, so managed mode outlives the process.
    /// </summary>
    public static partial class State
    {
        internal const string SiamKeyPath = @"SOFTWARE\HP\SIAM";
        internal const string ProvidersKeyPath = SiamKeyPath + @"\Providers";

        public static readonly SiamLogger logger = new SiamLogger();
        public static readonly SiamManagedMode managedMode = new SiamManagedMode();

        /// <summary>
        /// True once Register has run in this process.
        /// </summary>
        public static bool IsRegistered { get; private set; }

        /// <summary>
        /// Correlation id given to the last Register call of this process.
        /// </summary>
        public static string RegisteredProviderCorrelationIdentifier { get; private set; }

        /// <summary>
        /// Records the provider under HKLM\SOFTWARE\HP\SIAM\Providers\identifier and marks the
        /// process registered.
        /// </summary>
        public static void Register(string identifier, string name, string version, string publisher, string correlationId, Guid guid)
        {
            logger.information("Registering provider {0} ({1}) version {2}", identifier, name, version);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProvidersKeyPath + @"\" + identifier))
            {
                key.SetValue("Name", name ?? "");
                key.SetValue("Version", version ?? "");
                key.SetValue("Publisher", publisher ?? "");
                key.SetValue("CorrelationId", correlationId ?? "");
                key.SetValue("Guid", guid.ToString());
            }
            RegisteredProviderCorrelationIdentifier = correlationId;
            IsRegistered = true;
        }

        /// <summary>
        /// Whether the component is managed, read from and written to the registry value
        /// HKLM\SOFTWARE\HP\SIAM\IsManaged.
        /// </summary>
        public static bool IsManaged
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SiamKeyPath))
                {
                    object value = key?.GetValue("IsManaged");
                    return value != null && Convert.ToInt32(value) != 0;
                }
            }
            set
            {
                logger.information("IsManaged = {0}", value);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SiamKeyPath))
                {
                    key.SetValue("IsManaged", value ? 1 : 0, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// A direct WMI write is allowed only while the component is not managed; once managed,
        /// only a managed-mode document can end it.
        /// </summary>
        public static bool IsI1Allowed
        {
            get { return !IsManaged; }
        }
    }

    /// <summary>
    /// Carries out the SetComponentManagedMode exec directive.
    /// </summary>
    public class SiamManagedMode
    {
        /// <summary>
        /// Takes the directive's "managed" parameter ("true" or "false") and stores it with the
        /// correlation id of the provider that received it. Returns false when the parameter is
        /// missing or is not a boolean.
        /// </summary>
        public bool SetComponentManagedMode(SiamExec operation, string correlationId)
        {
            State.logger.tracein("correlationId = {0}", correlationId);
            bool managed = false;
            bool found = false;
            foreach (SiamExecParameter p in operation.Parameters)
            {
                if (p.Name == "managed")
                {
                    found = bool.TryParse(p.Value, out managed);
                }
            }
            if (!found)
            {
                State.logger.warning("SetComponentManagedMode needs a 'managed' parameter of 'true' or 'false'");
                return false;
            }

            State.IsManaged = managed;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(State.SiamKeyPath))
            {
                key.SetValue("ManagedCorrelationId", correlationId ?? "");
            }
            State.logger.traceout("managed = {0}", managed);
            return true;
        }
    }

    /// <summary>
    /// The providers' logger; each level writes through Serilog's static Log.
    /// </summary>
    public class SiamLogger
    {
        public void tracein() { Log.Verbose("Enter {Method}", Caller()); }
        public void tracein(string format, params object[] args) { Log.Verbose("Enter " + Caller() + ": " + format, args); }
        public void traceout() { Log.Verbose("Leave {Method}", Caller()); }
        public void traceout(string format, params object[] args) { Log.Verbose("Leave " + Caller() + ": " + format, args); }
        public void verbose(string format, params object[] args) { Log.Verbose(format, args); }
        public void information(string format, params object[] args) { Log.Information(format, args); }
        public void warning(string format, params object[] args) { Log.Warning(format, args); }
        public void error(string format, params object[] args) { Log.Error(format, args); }

        private static string Caller()
        {
            var method = new System.Diagnostics.StackFrame(2).GetMethod();
            return method == null ? "" : method.DeclaringType?.Name + "." + method.Name;
        }
    }
}
