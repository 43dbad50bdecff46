/*
 * Keeps an agent information string in AppSettings.AgentInformation as bytes encrypted with DPAPI
 * at LocalMachine scope, so the stored value is tied to this machine rather than to one user
 * account. Get decrypts the bytes and decodes them as UTF-8. Set encodes and encrypts a string,
 * and goes through Clear when given a null, empty or whitespace-only string. Each method logs and
 * swallows any exception, so Get returns an empty string both when nothing is stored and when
 * decryption fails.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;

namespace ixvevo.Platform.CPR_WMI_Provider.Common
{
    /// <summary>
    /// Store and retrieve Agent info in an encapsulating manner
    /// </summary>
    internal static class AgentInformationPersistence
    {
        /// <summary>
        /// The same entropy bytes go to both Protect and Unprotect. Data protected with different
        /// entropy cannot be unprotected, so Get would log the exception and return an empty
        /// string.
        /// </summary>
        private static readonly byte[] _Entropy = Encoding.UTF8.GetBytes("<agent-entropy-placeholder>");

        public static string Get()
        {
            HpLogger.Log.TraceIn();
            string result = string.Empty;
            try
            {
                if (AppSettings.AgentInformation != null)
                {
                    // Unprotect throws if the bytes were protected on another machine or have been
                    // altered; the catch below logs this, and result stays empty.
                    byte[] data = ProtectedData.Unprotect(AppSettings.AgentInformation, _Entropy, DataProtectionScope.LocalMachine);
                    result = Encoding.UTF8.GetString(data);
                    HpLogger.Log.Verbose("Agent Information Get");
                }
                else
                {
                    HpLogger.Log.Verbose("Agent Information Get - Failed");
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

        public static void Set(string agentInformation)
        {
            HpLogger.Log.TraceIn();
            try
            {
                // A whitespace-only value such as "  " clears the setting instead of storing it.
                if (!string.IsNullOrWhiteSpace(agentInformation))
                {
                    AppSettings.AgentInformation = ProtectedData.Protect(Encoding.UTF8.GetBytes(agentInformation), _Entropy, DataProtectionScope.LocalMachine);
                }
                else
                    AgentInformationPersistence.Clear();

                HpLogger.Log.Verbose("Agent Information Set");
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
        public static void Clear()
        {
            HpLogger.Log.TraceIn();
            try
            {
                AppSettings.AgentInformation = null;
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
