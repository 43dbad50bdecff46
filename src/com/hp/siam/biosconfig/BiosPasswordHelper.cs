using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Serilog;

namespace com.hp.siam.biosconfig
{
    /// <summary>
    /// This class locates the BCU and executes command "HPQPswd.exe /s /p ""{0}"" /f""{1}""" to get password binary file,
    /// then get the password in Base64. 
    /// Clients can use CreateBase64String to get the password in Base64 then call BCU 6.2.0 's\p preferences for setup/power-on.
    /// </summary>
    public class BiosPasswordHelper
    {
        #region Locating HPQPswd executable local variables section
        /// <summary>
        /// Empty until GetBCUBinaryLocation runs; InvokeHPPasswordUtility treats an empty value as
        /// "utility not found".
        /// </summary>
        private static string m_BCUInstallLocation = "";
        private static string m_HPPasswordUtility = "HPQPswd.exe";
        #endregion Locating HPQPswd executable local variables section

        #region Setup/Power-on passsword array generation local variables section
        /// <summary>
        /// Set by the Exited handler on a thread-pool thread and polled by the wait loop; it is
        /// static, so overlapping calls would share one flag.
        /// </summary>
        private static bool m_PasswordUtilityExited = false;
        #endregion Setup/Power-on passsword array generation local variables section

        #region Locating HPQPswd executable static constructor
        /// <summary>
        /// BiosPasswordHelper class static constructor.
        /// </summary>
        static BiosPasswordHelper()
        {
            // The initial value is empty, so this expansion has no effect; the location is set
            // later by GetBCUBinaryLocation.
            m_BCUInstallLocation = Environment.ExpandEnvironmentVariables(m_BCUInstallLocation);
        }
        #endregion Locating HPQPswd executable static constructor

        #region Locating HPQPswd executable private methods
        /// <summary>
        /// Determines the BCU binary location
        /// </summary>
        private static void GetBCUBinaryLocation()
        {
            // The 64-bit view is tried first, then the Wow6432Node copy. A path only counts if
            // HPQPswd.exe exists inside it.
            string binaryPath = (string)WinRegistry.Read(RegistryHive.LocalMachine, @"SOFTWARE\HP\MIK\Paths", "BcuBinaryPath");
            if (binaryPath == null)
            {
                binaryPath = (string)WinRegistry.Read(RegistryHive.LocalMachine, @"SOFTWARE\Wow6432Node\HP\MIK\Paths", "BcuBinaryPath");
            }
            if (binaryPath != null)
            {
                binaryPath = Environment.ExpandEnvironmentVariables(binaryPath);

                // A path that lacks the utility clears the location and falls through to the WMI
                // lookup instead of failing.
                if (!File.Exists(Path.Combine(binaryPath, m_HPPasswordUtility)))
                {
                    m_BCUInstallLocation = "";
                }
                else
                {
                    m_BCUInstallLocation = binaryPath;
                    return;
                }
            }

            // Determine the BCU installation location
            // Open the CIMv2 namespace on the local machine.
            var scope = new ManagementScope(@"\\localhost\ROOT\CIMV2");
            // Query the installed products for the BIOS Configuration Utility.
            var objectQuery = new ObjectQuery("SELECT * FROM Win32_Product WHERE Name='HP BIOS Configuration Utility'");
            // Win32_Product queries can be slow. If no product matches, the loop never runs and
            // the location stays empty.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery);

            foreach (ManagementObject result in searcher.Get())
            {
                // Only the first match is used. A product with no InstallLocation leaves the
                // location empty.
                m_BCUInstallLocation = Convert.ToString(result["InstallLocation"]);
                break;
            }
        }
        #endregion Locating HPQPswd executable private methods

        #region Setup/Power-on password array generation public methods
        /// <summary>
        /// Encodes a password with the password utility and returns it in Base64
        /// </summary>
        /// <param name="password">Password to encode</param>
        /// <param name="base64Password">Encoded password in Base64</param>
        /// <returns>false if the password utility could not be run</returns>
        public static Boolean CreateBase64String(string password, ref string base64Password)
        {
            // Generate Random File Name to these method calls
            string passwordBinFile = Path.GetTempFileName();
            // The location is looked up again on every call, so changes to the registry or the
            // installation take effect without a restart.
            GetBCUBinaryLocation();

            // An empty password returns true without running the utility and leaves base64Password
            // unchanged; the temp file created above is deleted.
            if (!(password.Equals("")))
            {
                // On failure the temp file from GetTempFileName stays on disk.
                if (!InvokeHPPasswordUtility(password, passwordBinFile))
                {
                    return false;
                }

                // Reading the file can throw, and an exception propagates to the caller and skips
                // the delete below.
                Byte[] passwordBinArray = ReadPasswordBinFile(passwordBinFile);
                base64Password = Convert.ToBase64String(passwordBinArray);

                // Remove Password binary file created.
                if (File.Exists(passwordBinFile))
                {
                    File.Delete(passwordBinFile);
                }
            }
            else
            {
                File.Delete(passwordBinFile);
            }
            return true;
        }
        #endregion Setup/Power-on password array generation public methods

        #region Setup/Power-on passsword array generation private methods
        /// <summary>
        /// Runs the password utility to write the encoded password file
        /// </summary>
        /// <param name="password">Password to encode</param>
        /// <param name="passwordBinFile">File the utility writes to</param>
        /// <returns>true if the utility finished within 5 seconds</returns>
        static bool InvokeHPPasswordUtility(string password, string passwordBinFile)
        {
            // Both the empty-location and missing-file checks map to the same false result as a
            // timeout.
            if (m_BCUInstallLocation.Equals(""))
            {
                return false;
            }

            string passwordUtility = Path.Combine(m_BCUInstallLocation, m_HPPasswordUtility);
            if (!File.Exists(passwordUtility))
            {
                return false;
            }
            // A quote in the password would break out of the quoted argument
            if (password.Contains("\""))
            {
                return false;
            }
            // Formulate Command; trailing backslashes are doubled so they don't escape the closing quote
            string arguments = String.Format(@"/s /p""{0}"" /f""{1}""", Regex.Replace(password, @"(\\+)$", "$1$1"), passwordBinFile);

            // Counts elapsed wait time in 100 ms steps. More than 5000 means the wait timed out.
            int timeout = 0; // No command execution time taken yet => 0 miliseconds
            Process process;
            try
            {
                // The flag is reset before Start so that an exit from an earlier run is not
                // mistaken for this one.
                m_PasswordUtilityExited = false;
                // Create Process
                process = new Process
                {
                    // To prevent console window popup
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        FileName = passwordUtility,
                        Arguments = arguments
                    },
                    EnableRaisingEvents = true
                };
                // The handler is attached before Start, which makes a very fast exit still set the
                // flag.
                process.Exited += new EventHandler(PasswordUtilityExited);

                process.Start();
            }
            catch (Exception e)
            {
                Log.Information(e, String.Format("Unable to invoke the application \"{0}\"", passwordUtility));
                return false;
            }

            // Up to 50 sleeps of 100 ms. On the 51st pass timeout reaches 5100 and the loop
            // breaks.
            while (!m_PasswordUtilityExited)
            {
                // increment count
                timeout += 100;

                // If command execution time extends 5 Seconds, exit while loop.
                if (timeout > 5000)
                {
                    break;
                }

                // Thread sleeps 100 Milliseconds
                Thread.Sleep(100);
            }

            // Check whether command execution time is within 5 Seconds.
            if (timeout > 5000)
            {
                // On timeout the process is left running and the temp file is not cleaned up here.
                return false;
            }

            // A utility that exits with a non-zero code has not written the file.
            if (process.ExitCode != 0)
            {
                return false;
            }

            // HP Password Utility executed Successfully
            return true;
        }

        /// <summary>
        /// Event handler to exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void PasswordUtilityExited(object sender, EventArgs e)
        {
            m_PasswordUtilityExited = true;
        }

        /// <summary>
        /// ReadPasswordBinFile
        /// </summary>
        /// <param name="passwordBinFile">PasswordBinFile</param>
        /// <returns>Password Bin Array</returns>
        static Byte[] ReadPasswordBinFile(String passwordBinFile)
        {
            using (BinaryReader reader = new BinaryReader(File.Open(passwordBinFile, FileMode.Open, FileAccess.Read)))
            {
                int index = 0;
                // The cast assumes the file is smaller than 2 GB. An empty file gives an empty
                // array and Base64 "".
                int count = (int)reader.BaseStream.Length;
                Byte[] passwordBinArray = new Byte[count];
                while (index < count)
                {
                    // ReadBytes may return fewer bytes than requested, so the loop continues until
                    // the whole length is copied. If the file shrinks while being read, a
                    // zero-length read would make the loop spin forever.
                    Byte[] readData = reader.ReadBytes(count - index);
                    Buffer.BlockCopy(readData, 0, passwordBinArray, index, readData.Length);
                    index += readData.Length;
                }

                return passwordBinArray;
            }
        }
        #endregion

    }
}
