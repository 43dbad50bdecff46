/*
 * The configuration back end of BiosWmiAdapter: reads BIOS settings from the HP_BIOSSetting
 * instances of a WMI namespace and writes them through the SetBIOSSetting method of the
 * HPBIOS_BIOSSettingInterface instance, passing the caller's auth string as the password.
 */
using System;
using System.Management;
using com.hp.siam;

namespace com.hp.dfm.bioswmi
    {
    public class BiosConfigurationWmi
        {
        private const string GET_SETTING_QUERY_FMT = "SELECT * FROM HP_BIOSSetting where Name = '{0}'";
        private const string BIOS_SETTING_INTF_QUERY = "SELECT * FROM HPBIOS_BIOSSettingInterface";
        private const string CLASS_ENUMERATION = "HPBIOS_BIOSEnumeration";

        /// <summary>
        /// Returned by SetBiosSettingValue when no HPBIOS_BIOSSettingInterface instance exists
        /// (WMI result code "Operation failed").
        /// </summary>
        private const uint RESULT_OPERATION_FAILED = 4;

        private ManagementScope m_scope;

        /// <summary>
        /// sMachine names the computer to query; null means this one.
        /// </summary>
        public BiosConfigurationWmi(string sMachine, string sNamespace)
            {
            m_scope = new ManagementScope(@"\\" + (sMachine ?? ".") + @"\" + sNamespace);
            }

        /// <summary>
        /// Returns the first HP_BIOSSetting instance whose Name equals sName, or null.
        /// </summary>
        internal ManagementObject GetBiosSettingObject(string sName)
            {
            string sEscapedName = (null == sName) ? null : sName.Replace("\\", "\\\\").Replace("'", "\\'");
            ObjectQuery query = new ObjectQuery(String.Format(GET_SETTING_QUERY_FMT, sEscapedName));
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(m_scope, query);
            foreach (ManagementObject mo in moSearcher.Get())
                {
                return mo;
                }
            return null;
            }

        /// <summary>
        /// Gives CurrentValue for an enumeration setting and Value for any other; false when no
        /// setting has that name.
        /// </summary>
        public bool GetBiosSettingValue(string sName, out string sValue)
            {
            sValue = string.Empty;
            try
                {
                ManagementObject moSetting = GetBiosSettingObject(sName);
                if (null == moSetting)
                    {
                    State.logger.verbose("BiosConfigurationWmi: no setting named '{0}'", sName);
                    return false;
                    }
                object oValue = (CLASS_ENUMERATION == (string)moSetting["__CLASS"]) ? moSetting["CurrentValue"] : moSetting["Value"];
                sValue = (null == oValue) ? string.Empty : oValue.ToString();
                return true;
                }
            catch (ManagementException mex)
                {
                State.logger.error("ManagementException {0} occurred while querying for WMI data (name = '{1}'): {2}",
                                      mex.ErrorCode, sName, mex.Message);
                return false;
                }
            }

        /// <summary>
        /// Gives the setting's value split at commas, in order; false when no setting has that name.
        /// </summary>
        public bool GetBiosSettingValue(string sName, out string[] asValues)
            {
            asValues = null;
            string sValue;
            if (!GetBiosSettingValue(sName, out sValue))
                {
                return false;
                }
            asValues = sValue.Split(',');
            return true;
            }

        /// <summary>
        /// Calls SetBIOSSetting(Name, Value, Password) with sAuthString as the password and returns
        /// the method's Return value.
        /// </summary>
        public uint SetBiosSettingValue(string sName, string sValue, string sAuthString)
            {
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(m_scope, new ObjectQuery(BIOS_SETTING_INTF_QUERY));
            foreach (ManagementObject moInterface in moSearcher.Get())
                {
                ManagementBaseObject inParams = moInterface.GetMethodParameters("SetBIOSSetting");
                inParams["Name"] = sName;
                inParams["Value"] = sValue;
                inParams["Password"] = sAuthString;
                ManagementBaseObject outParams = moInterface.InvokeMethod("SetBIOSSetting", inParams, null);
                uint uiReturn = Convert.ToUInt32(outParams["Return"]);
                State.logger.information("SetBIOSSetting('{0}') returned {1}", sName, uiReturn);
                return uiReturn;
                }
            State.logger.error("Could not find an instance of HPBIOS_BIOSSettingInterface");
            return RESULT_OPERATION_FAILED;
            }

        /// <summary>
        /// Text of a WMI result code (0 to 6, 32768 to 32770), as BiosPublicWmi words it; empty for
        /// codes that are not WMI result codes.
        /// </summary>
        public string GetSubcodeInfo(int iStatusCode)
            {
            if ((0 <= iStatusCode && iStatusCode <= 6) || (32768 <= iStatusCode && iStatusCode <= 32770))
                {
                return BiosPublicWmi.GetSubcodeInfo(iStatusCode);
                }
            return string.Empty;
            }
        }
    }
