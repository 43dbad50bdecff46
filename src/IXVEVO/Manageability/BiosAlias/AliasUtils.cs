using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using com.hp.dfm.bioswmi;
using Serilog;

namespace IXVEVO.Manageability.BiosAlias
{
    /// <summary>
    /// Translates alias setting names and values to the native ones of this machine and back.
    /// Alias names and alias values match without regard to case; native values match exactly.
    /// </summary>
    public static class AliasUtils
    {
        private const string BIOS_NAMESPACE = @"root\HP\InstrumentedBIOS";

        /// <summary>
        /// Returns the native name for an alias: the first of its settings present on this machine,
        /// else its first setting. A name that is no alias comes back unchanged.
        /// </summary>
        public static string GetActualSettingName(string name)
        {
            SettingDefinition setting = GetActualSetting(name);
            return setting == null ? name : setting.Name;
        }

        /// <summary>
        /// Returns the alias value that owns the native value, else the native value itself.
        /// </summary>
        public static string GetAliasSettingValue(string aliasName, string nativeValue)
        {
            SettingDefinition setting = GetActualSetting(aliasName);
            if (setting != null)
            {
                SettingValue aliasValue = setting.Values.FirstOrDefault(v => v.Values.Contains(nativeValue));
                if (aliasValue != null)
                {
                    return aliasValue.Name;
                }
            }
            return nativeValue;
        }

        /// <summary>
        /// Returns the native values an alias value stands for, in order of preference, else a list
        /// holding only the given value.
        /// </summary>
        public static List<string> GetActualSettingValueList(string aliasName, string aliasValue)
        {
            SettingDefinition setting = GetActualSetting(aliasName);
            if (setting != null)
            {
                SettingValue value = setting.Values.FirstOrDefault(v => string.Equals(v.Name, aliasValue, StringComparison.OrdinalIgnoreCase));
                if (value != null && value.Values.Count > 0)
                {
                    return new List<string>(value.Values);
                }
            }
            return new List<string> { aliasValue };
        }

        /// <summary>
        /// True when this machine has an HP_BIOSSetting of that native name.
        /// </summary>
        public static bool IsSettingPresent(string nativeName)
        {
            if (nativeName == null)
            {
                return false;
            }
            try
            {
                return new BiosConfigurationWmi(null, BIOS_NAMESPACE).GetBiosSettingObject(nativeName) != null;
            }
            catch (ManagementException e)
            {
                Log.Information("IsSettingPresent('{0}'): {1}", nativeName, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The setting definition an alias resolves to on this machine, or null for a name that is
        /// no alias (or an alias without settings).
        /// </summary>
        private static SettingDefinition GetActualSetting(string aliasName)
        {
            CollectionOf<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile(false);
            AliasSetting alias = aliasSettings?.FirstOrDefault(a => string.Equals(a.Name, aliasName, StringComparison.OrdinalIgnoreCase));
            if (alias == null || alias.Settings.Count == 0)
            {
                return null;
            }
            return alias.Settings.FirstOrDefault(s => IsSettingPresent(s.Name)) ?? alias.Settings[0];
        }
    }
}
