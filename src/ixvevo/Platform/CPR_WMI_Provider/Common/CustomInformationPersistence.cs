/*
 * Encrypts custom-information strings with DPAPI under machine scope and stores the resulting
 * blobs through AppSettings, either in one unindexed slot or in per-index slots. Set and Get must
 * use the same index, or both none, for a string to round-trip. Every method catches and logs
 * exceptions, so failures do not reach callers, and reads then return string.Empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;

namespace ixvevo.Platform.CPR_WMI_Provider.Common
{
    /// <summary>
    /// Store and retrieve custom info in an encapsulating manner
    /// </summary>
    internal static class CustomInformationPersistence
    {
        /// <summary>
        /// Extra entropy passed to every Protect and Unprotect call. If it changes, blobs written
        /// earlier no longer decrypt, and Get turns that failure into an empty result.
        /// </summary>
        private static readonly byte[] _Entropy = Encoding.UTF8.GetBytes("<custom-entropy-placeholder>");

        public static string Get()
        {
            HpLogger.Log.TraceIn();
            string result = string.Empty;
            try
            {
                // The property reads the registry on each access, so this null check and the
                // Unprotect argument are two separate reads.
                if (AppSettings.CustomInformation != null)
                {
                    // Machine scope lets any account on this machine decrypt the blob. Unprotect
                    // throws if the data was protected with other entropy or on another machine,
                    // and the catch then leaves result empty.
                    byte[] data = ProtectedData.Unprotect(AppSettings.CustomInformation, _Entropy, DataProtectionScope.LocalMachine);
                    result = Encoding.UTF8.GetString(data);
                    HpLogger.Log.Verbose("Custom Information Get");
                }
                else
                {
                    HpLogger.Log.Verbose("Custom Information Get - Failed");
                }
            }
            catch (Exception ex)
            {
                HpLogger.Log.Exception(ex);
            }
            finally
            {
                HpLogger.Log.TraceOut();
            }

            return result;
        }

        public static string Get(byte index)
        {
            HpLogger.Log.TraceIn();
            string result = string.Empty;
            try
            {
                if (AppSettings.GetCustomInformationForIndex(index) != null)
                {
                    // A missing slot and a failed decryption both yield string.Empty. Set never
                    // stores a blank string, because blank input clears the slot instead.
                    byte[] data = ProtectedData.Unprotect(AppSettings.GetCustomInformationForIndex(index), _Entropy, DataProtectionScope.LocalMachine);
                    result = Encoding.UTF8.GetString(data);
                    HpLogger.Log.Verbose("Custom Information Get for failover index: " + index.ToString());
                }
                else
                {
                    HpLogger.Log.Verbose("Custom Information Get - Failed or Empty for failover index: " + index.ToString());
                }
            }
            catch (Exception ex)
            {
                HpLogger.Log.Exception(ex);
            }
            finally
            {
                HpLogger.Log.TraceOut();
            }

            return result;
        }

        public static void Set(string customInformation)
        {
            HpLogger.Log.TraceIn();
            try
            {
                // Null, empty or whitespace-only input is not stored; it clears the unindexed slot
                // through Clear instead.
                if (!string.IsNullOrWhiteSpace(customInformation))
                {
                    AppSettings.CustomInformation = ProtectedData.Protect(Encoding.UTF8.GetBytes(customInformation), _Entropy, DataProtectionScope.LocalMachine);
                }
                else
                {
                    CustomInformationPersistence.Clear();
                }

                // This line is logged after either branch, so it does not show whether a value was
                // stored or cleared.
                HpLogger.Log.Verbose("Custom Information Set");
            }
            catch (Exception ex)
            {
                HpLogger.Log.Exception(ex);
            }
            finally
            {
                HpLogger.Log.TraceOut();
            }
        }

        public static void Set(string customInformation, byte index)
        {
            HpLogger.Log.TraceIn();
            try
            {
                if (!string.IsNullOrWhiteSpace(customInformation))
                {
                    AppSettings.SetCustomInformationForIndex(ProtectedData.Protect(Encoding.UTF8.GetBytes(customInformation), _Entropy, DataProtectionScope.LocalMachine), index);
                }
                else
                {
                    // Blank input passes null to the indexed setter, which hands it on to the
                    // byte[] registry write for that slot.
                    AppSettings.SetCustomInformationForIndex(null, index);
                }

                HpLogger.Log.Verbose("Custom Information Set for failover index: " + index.ToString());
            }
            catch (Exception ex)
            {
                HpLogger.Log.Exception(ex);
            }
            finally
            {
                HpLogger.Log.TraceOut();
            }
        }

        /// <summary>
        /// Resets only the unindexed slot; an indexed slot is reset only through Set with a blank
        /// string and that index.
        /// </summary>
        public static void Clear()
        {
            HpLogger.Log.TraceIn();
            try
            {
                AppSettings.CustomInformation = null;
            }
            catch (Exception ex)
            {
                HpLogger.Log.Exception(ex);
            }
            finally
            {
                HpLogger.Log.TraceOut();
            }
        }
    }
}
