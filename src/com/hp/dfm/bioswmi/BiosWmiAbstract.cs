/*
 * Declares the contract every BIOS settings back end must meet. It has typed getters for string,
 * integer and list settings, setters that take an integer, a string or a list, a setup password
 * setter, and setters that also return a numeric Subcode with its SubcodeInfo text. Each call
 * returns an ItemDispositionCode, and sName must match the Name that the firmware's WMI objects
 * expose.
 */
using System;
using System.Management;
using com.hp.siam;

namespace com.hp.dfm.bioswmi
    {
    /// <summary>
    /// Abstract base with no state or shared logic, so callers can hold this type whichever back
    /// end sits behind it. The getter overloads differ only in their out parameter type, so the
    /// caller's choice of variable decides which setting class is accepted. The Subcode overloads
    /// add the raw numeric result and its text, while the others return the disposition alone.
    /// sAuthString in the five-argument setter carries the admin password as base64 text.
    /// </summary>
    public abstract class BiosWmiAbstract
        {
        /// <summary>
        /// Get the Bios Setting Value
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Current setting value</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode GetBiosSettingValue(string sName, out string sValue, out int Subcode, out string SubcodeInfo);

        /// <summary>
        /// Get the Bios Setting Value
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Current setting value</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode GetBiosSettingValue(string sName, out string sValue);

        /// <summary>
        /// Get the Bios Setting Value
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="iValue">Current setting value</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode GetBiosSettingValue(string sName, out int iValue);

        /// <summary>
        /// Get the Bios Setting Value
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="asValues">Array of current setting values</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode GetBiosSettingValue(string sName, out string[] asValues);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="iValue">Target setting value (Integer)</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosSettingValue(string sName, int iValue);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="asValues">Array of Target setting value</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosSettingValue(string sName, string[] asValues);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Target setting value (string)</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosSettingValue(string sName, string sValue);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Target setting value (string)</param>
        /// <param name="Subcode">Specific error code</param>
        /// <param name="SubcodeInfo">Specific error code information</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosPassword(string sName, string sValue, out int Subcode, out string SubcodeInfo);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// If the bios password is not set then you will not need to pass the Auth string.
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Target setting value (string)</param>
        /// <param name="sAuthString">Unicode plain text with bios admin password in base64 format.</param>
        /// <param name="Subcode">Specific error code</param>
        /// <param name="SubcodeInfo">Specific error code information</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosSettingValue(string sName, string sValue,
                                    string sAuthString, out int Subcode, out string SubcodeInfo);

        /// <summary>
        /// Set the BIOS setting on target device, this will NOT write the settings to the device
        /// in flash, only update the values in the WMI object which will then be written upong reboot
        /// NOTE: sName must conform to Name value in WMI object, or vice versa
        /// </summary>
        /// <param name="sName">Name of the BIOS setting from the WMI object</param>
        /// <param name="sValue">Target setting value (string)</param>
        /// <param name="Subcode">Specific error code</param>
        /// <param name="SubcodeInfo">Specific error code information</param>
        /// <returns>Success or error code</returns>
        public abstract ItemDispositionCode SetBiosSettingValue(string sName, string sValue, out int Subcode, out string SubcodeInfo);
        }
    }
