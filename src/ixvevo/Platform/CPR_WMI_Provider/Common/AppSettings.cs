/*
 * Wraps registry access for the recovery settings kept under one subkey. Private Set/Get pairs for
 * bool, string and byte[] values open that key through RegistryHelper on every call, in the
 * local-machine hive or, for the Local pair, in the current-user hive. Getters swallow any
 * exception and fall back to the caller's default, while setters let exceptions reach the caller.
 * The public properties and indexed methods map fixed value names onto these helpers, and each
 * call opens and disposes its own key, so no state is shared between calls.
 */
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;
using System.Security.Cryptography;

namespace ixvevo.Platform.CPR_WMI_Provider.Common
{
    /// <summary>
    /// Static properties reading and writing to the registry
    /// </summary>
    public abstract class AppSettings
    {
        /// <summary>
        /// Subkey path used in both hives; every value this class reads or writes sits directly
        /// under it.
        /// </summary>
        private const string RegistryKey = @"Software\HP\HP Cloud Platform Recovery";
        private const string CustomKeyPathValue = "CustomKeyPath";
        private const string CustomInformationValue = "CustomInformation";
        private const string AgentInformationValue = "AgentInformation";

        /// <summary>
        /// Opens a writable local-machine key with no try/catch, so a failure to open or write
        /// reaches the caller, unlike the getters.
        /// </summary>
        private static void Set(string name, bool value)
        {
            using (var registry = RegistryHelper.LocalMachine(RegistryKey))
            {
                registry.Set(name, value);
            }
        }

        private static bool Get(string name, bool defaultValue)
        {
            // Any failure, such as a missing key or denied access, is ignored so the read degrades
            // to defaultValue.
            try
            {
                using (var registry = RegistryHelper.LocalMachineRead(RegistryKey))
                {
                    return registry.Get(name, defaultValue);
                }
            }
            catch { }

            return defaultValue;
        }

        private static void Set(string name, string value)
        {
            using (var registry = RegistryHelper.LocalMachine(RegistryKey))
            {
                // A null string deletes the value instead of writing it, so a later Get returns
                // its default.
                if (value == null)
                {
                    registry.DeleteValue(name);
                }
                else
                {
                    registry.Set(name, value);
                }
            }
        }

        private static string Get(string name, string defaultValue)
        {
            try
            {
                using (var registry = RegistryHelper.LocalMachineRead(RegistryKey))
                {
                    return registry.Get(name, defaultValue);
                }
            }
            catch { }

            return defaultValue;
        }

        private static void Set(string name, byte[] value)
        {
            using (var registry = RegistryHelper.LocalMachine(RegistryKey))
            {
                registry.Set(name, value);
            }
        }

        private static byte[] Get(string name, byte[] defaultValue)
        {
            try
            {
                using (var registry = RegistryHelper.LocalMachineRead(RegistryKey))
                {
                    return registry.Get(name, defaultValue);
                }
            }
            catch { }

            return defaultValue;
        }

        /// <summary>
        /// Current-user counterpart of the string setter; it writes value as given, with no null
        /// check or delete.
        /// </summary>
        private static void LocalSet(string name, string value)
        {
            using (var registry = RegistryHelper.CurrentUser(RegistryKey))
            {
                registry.Set(name, value);
            }
        }

        private static string LocalGet(string name, string defaultValue)
        {
            try
            {
                using (var registry = RegistryHelper.CurrentUserRead(RegistryKey))
                {
                    return registry.Get(name, defaultValue);
                }
            }
            catch { }

            return defaultValue;
        }
        
        /// <summary>
        /// Per-user setting kept in the current-user hive; reads yield null when the value is
        /// absent or unreadable.
        /// </summary>
        public static string CustomKeyPath
        {
            get
            {
                return LocalGet(CustomKeyPathValue, null);
            }
            set
            {
                LocalSet(CustomKeyPathValue, value);
            }
        }

        /// <summary>
        /// Protected blob for the unindexed slot; the getter returns null when the value is absent
        /// or the read fails.
        /// </summary>
        public static byte[] CustomInformation
        {
            get
            {
                return Get(CustomInformationValue, default(byte[]));
            }
            set
            {
                Set(CustomInformationValue, value);
            }
        }

        public static byte[] AgentInformation
        {
            get
            {
                return Get(AgentInformationValue, default(byte[]));
            }
            set
            {
                Set(AgentInformationValue, value);
            }
        }

        public static byte[] GetCustomInformationForIndex(byte index)
        {
            // The value name is built by appending the index's decimal text. For example, index 3
            // gives CustomInformation3. Indexed slots therefore sit beside the unindexed
            // CustomInformation value and run from CustomInformation0 to CustomInformation255.
            string CustomInformationIndexKeyValue = CustomInformationValue + index.ToString();
            HpLogger.Log.Verbose("Failover Get CustomInformationIndexKeyValue at: " + CustomInformationIndexKeyValue);
            return Get(CustomInformationIndexKeyValue, default(byte[]));
        }

        public static void SetCustomInformationForIndex(byte[] value, byte index)
        {
            // Uses the same naming scheme as the getter, so a blob written for an index is read
            // back only by that same index.
            string CustomInformationIndexKeyValue = CustomInformationValue + index.ToString();
            HpLogger.Log.Verbose("Failover Set CustomInformationIndexKeyValue at: " + CustomInformationIndexKeyValue);
            Set(CustomInformationIndexKeyValue, value);
        }

    }
}
