using System;
using Microsoft.Win32;
using Serilog;

namespace com.hp.siam.biosconfig
{
    /// <summary>
    /// Provides simple access to a registry hive
    /// by using 64 bit View
    /// </summary>
    public class WinRegistry
    {
        /// <summary>
        /// Private constructor to not allow instances
        /// </summary>
        private WinRegistry()
        {

        }

        /// <summary>
        /// Reads a value from the given hive
        /// with registry view 64 under the specified section
        /// </summary>
        /// <param name="sSubKeyPath">The path where we must read from</param>
        /// <param name="sKeyName">The variable name we must read</param>
        /// <returns>The value read, or null if the section is missing or the read fails</returns>
        public static object Read(RegistryHive registryHive, string sSubKeyPath, string sKeyName)
        {
            // The 64-bit view is always used, so a 32-bit process sees the native keys rather than
            // Wow6432Node redirection.
            RegistryKey myKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            // A missing subkey returns null without logging, the same as a missing value.
            RegistryKey mySubKey = myKey.OpenSubKey(sSubKeyPath);
            if (mySubKey == null)
            {
                myKey.Close();
                return null;
            }

            try
            {
                // GetValue returns null when the value name does not exist. REG_EXPAND_SZ data is
                // returned already expanded.
                object objectValue = mySubKey.GetValue(sKeyName);
                mySubKey.Close();
                myKey.Close();
                return objectValue;
            }
            catch (Exception e)
            {
                ExceptionHandling(mySubKey, myKey, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Writes a value in the given hive
        /// with registry view 64 under the specified section
        /// </summary>
        /// <param name="sSubKeyPath">The path where we must write to</param>
        /// <param name="sKeyName">The variable name we must write</param>
        /// <param name="sKeyValue">The value we want to write</param>
        /// <returns>
        /// -1 : Fail
        /// 0 : Success
        /// </returns>
        public static int Write<T>(RegistryHive registryHive, string sSubKeyPath, string sKeyName, T sKeyValue)
        {
            RegistryKey myKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            // An existing key is opened writable. Otherwise the key is created, along with any
            // missing parents. A key that can't be opened or created (no rights) reports -1.
            RegistryKey mySubKey;
            try
            {
                mySubKey = myKey.OpenSubKey(sSubKeyPath, true) ?? myKey.CreateSubKey(sSubKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception e)
            {
                Log.Information(e.Message);
                mySubKey = null;
            }
            if (mySubKey == null)
            {
                myKey.Close();
                return -1;
            }

            try
            {
                // The registry type is inferred from the runtime type of sKeyValue. A null value
                // throws and is reported as -1.
                mySubKey.SetValue(sKeyName, sKeyValue);
                mySubKey.Close();
                myKey.Close();
                return 0;
            }
            catch (Exception e)
            {
                ExceptionHandling(mySubKey, myKey, e.Message, e.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Deletes a registry entry in the given hive
        /// with registry view 64 under the specified section
        /// </summary>
        /// <param name="sSubKeyPath">The path where we must delete from</param>
        /// <param name="sKeyName">The variable name we must delete</param>
        /// <returns>
        /// -1 : Fail
        /// 0 : Success
        /// </returns>
        public static Int32 Delete(RegistryHive registryHive, string sSubKeyPath, string sKeyName)
        {
            RegistryKey myKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
            // Deleting from a missing subkey, or one that can't be opened writable, reports failure
            // instead of creating the key.
            RegistryKey mySubKey;
            try
            {
                mySubKey = myKey.OpenSubKey(sSubKeyPath, true);
            }
            catch (Exception e)
            {
                Log.Information(e.Message);
                mySubKey = null;
            }
            if (mySubKey == null)
            {
                myKey.Close();
                return -1;
            }

            try
            {
                // DeleteValue throws when the value is absent, so deleting a nonexistent value
                // returns -1.
                mySubKey.DeleteValue(sKeyName);
                mySubKey.Close();
                myKey.Close();
                return 0;
            }
            catch (Exception e)
            {
                ExceptionHandling(mySubKey, myKey, e.Message, e.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Handle exceptions
        /// </summary>
        /// <param name="subRegistryKey">The subregistry where the function fails</param>
        /// <param name="registryKey">The base registry key</param>
        /// <param name="exceptionMessage">The exception message</param>
        /// <param name="exceptionStackTrace">The exception stack track</param>
        private static void ExceptionHandling(RegistryKey subRegistryKey, RegistryKey registryKey, string exceptionMessage, string exceptionStackTrace)
        {
            Log.Information(exceptionMessage);
            Log.Information(exceptionStackTrace);
            // Closes both keys on the error path, because the try blocks close them only on
            // success.
            subRegistryKey.Close();
            registryKey.Close();
        }
    }
}
