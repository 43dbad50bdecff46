using System;
using System.Collections.Generic;
using System.Management;
using Serilog;

namespace com.hp.dfm.bioswmi.Models
{
    /// <summary>
    /// Reads the BIOS settings from the instrumented BIOS WMI namespace and sets the setup password
    /// through the configuration back end.
    /// </summary>
    public class BiosConfiguration : IDisposable
    {
        private const string BIOS_NAMESPACE = @"root\HP\InstrumentedBIOS";
        private const string ALL_SETTINGS_QUERY = "SELECT * FROM HP_BIOSSetting";
        private const string SETUP_PASSWORD = "Setup Password";
        private const string TAGGED_PASSWORD_PREFIX = "<utf-16/>";

        /// <summary>
        /// Settings loaded by ReadSettings, keyed by name; empty until then.
        /// </summary>
        private Dictionary<string, BiosSetting> _settings = new Dictionary<string, BiosSetting>();

        /// <summary>
        /// Loads every HP_BIOSSetting of the machine.
        /// </summary>
        public void ReadSettings()
        {
            var settings = new Dictionary<string, BiosSetting>();
            var searcher = new ManagementObjectSearcher(BIOS_NAMESPACE, ALL_SETTINGS_QUERY);
            foreach (ManagementObject mo in searcher.Get())
            {
                BiosSetting setting = FromManagementObject(mo);
                if (!settings.ContainsKey(setting.Name))
                {
                    settings.Add(setting.Name, setting);
                }
            }
            _settings = settings;
            Log.Information("ReadSettings: {0} settings loaded", _settings.Count);
        }

        /// <summary>
        /// Returns the named setting from the loaded ones, or from a query of its own when nothing is
        /// loaded. Throws KeyNotFoundException for a name this machine lacks.
        /// </summary>
        public BiosSetting ReadSetting(string name)
        {
            BiosSetting setting;
            if (_settings.Count > 0)
            {
                if (name != null && _settings.TryGetValue(name, out setting))
                {
                    return setting;
                }
            }
            else
            {
                ManagementObject mo = new BiosConfigurationWmi(null, BIOS_NAMESPACE).GetBiosSettingObject(name);
                if (mo != null)
                {
                    return FromManagementObject(mo);
                }
            }
            throw new KeyNotFoundException(string.Format("BIOS setting '{0}' is not present on this machine", name));
        }

        /// <summary>
        /// Sets the setup password to newValue, authorized by currentValue, both as UTF-16 tagged
        /// text; returns the SetBIOSSetting result (0 on success).
        /// </summary>
        public uint SetSetupPassword(string newValue, string currentValue)
        {
            var configurationWmi = new BiosConfigurationWmi(null, BIOS_NAMESPACE);
            uint result = configurationWmi.SetBiosSettingValue(SETUP_PASSWORD, TAGGED_PASSWORD_PREFIX + newValue,
                                                               TAGGED_PASSWORD_PREFIX + currentValue);
            Log.Information("SetSetupPassword: result {0}", result);
            return result;
        }

        public void Dispose()
        {
            _settings.Clear();
        }

        /// <summary>
        /// Builds the setting object for the instance's WMI class.
        /// </summary>
        private static BiosSetting FromManagementObject(ManagementBaseObject mo)
        {
            BiosSetting setting;
            switch ((string)mo["__CLASS"])
            {
                case "HPBIOS_BIOSEnumeration":
                    setting = new BiosEnumerationSetting { Type = BiosSettingType.Enumeration, Value = (string)mo["CurrentValue"] };
                    break;
                case "HPBIOS_BIOSInteger":
                    setting = new BiosNumericSetting { Type = BiosSettingType.Numeric, Value = Convert.ToInt32(mo["Value"]) };
                    break;
                case "HPBIOS_BIOSOrderedList":
                    setting = new BiosOrderedListSetting { Type = BiosSettingType.OrderedList, Value = ((string)mo["Value"] ?? string.Empty).Split(',') };
                    break;
                case "HPBIOS_BIOSPassword":
                    setting = new BiosSetting { Type = BiosSettingType.Password };
                    break;
                default:
                    setting = new BiosSetting { Type = BiosSettingType.String };
                    break;
            }
            setting.Name = (string)mo["Name"];
            return setting;
        }
    }
}
