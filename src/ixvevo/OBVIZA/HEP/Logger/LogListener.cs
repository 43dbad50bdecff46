/*
 * Writes log lines to a file and rolls it into numbered archives when it grows past a size limit.
 * The abstract LogListener holds a public level and can overwrite it from a registry policy value.
 * LogListenerFile resolves the file path and reads the size limit from another policy value once.
 * It checks the size at construction and then periodically from WriteLine. Registry and file
 * errors are swallowed rather than passed to the caller.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace ixvevo.OBVIZA.HEP.Logger
{
    public abstract class LogListener
    {
        /// <summary>
        /// Public and writable; WriteLine in LogListenerFile writes every line regardless of this
        /// value.
        /// </summary>
        public Level level = Level.Information;
        
        protected LogListener()
        {
            
        }

        public abstract void WriteLine(Level severity, DateTime timeStamp, int threadId, string caller, string value);

        /// <summary>
        /// Opens sPolicySubkeyName beneath a fixed policies key in HKLM. If the named value is a
        /// string, it is parsed as a Level name ignoring case, so "error" gives Error and "5" also
        /// gives Error. An unknown name throws inside the try and leaves level unchanged, as do a
        /// missing key and a non-string value.
        /// </summary>
        protected void UpdateLogLevelFromRegistry(string sPolicySubkeyName, string sLogLevelPolicyName)
        {
            try
            {
                RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software\\Policies\\HP\\" + sPolicySubkeyName);
                if (hklm != null)
                {
                    object value = null;
                    value = hklm.GetValue(sLogLevelPolicyName); //set in registry Policies
                    if (value != null)
                    {
                        if (value.GetType() == typeof (string))
                        {
                            level = (Level) Enum.Parse(typeof (Level), (string) value, true);
                        }
                    }
                    hklm.Close();
                }
            }
            catch
            {
                // swallow the exception
            }                  
        }
    }

    public class LogListenerFile : LogListener
    {
        private readonly string m_sFileSizePolicyName;
        private readonly string m_sLogFilePath;
        private readonly string m_sPolicySubkeyName;
        private int m_iLogCounter;
        private readonly string m_sLogLevelPolicyName;
        /// <summary>
        /// -1 marks the size limit as not yet read; MaxFileSize replaces it on first use.
        /// </summary>
        private int m_iMaxFileSize = -1;

        public LogListenerFile(Level logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName)
            : this(logLevel, sPolicySubkeyName, sLogLevelPolicyName, sLogFileName, "MaxLogSize")
        {
        }

        /// <summary>
        /// Size limit in kilobytes, read from the registry on first access and cached.
        /// HandleMaxFileSize compares the file length with this value times 1024, so the default of
        /// 1024 means 1 MiB.
        /// </summary>
        private int MaxFileSize
        {
            get
            {
                var iMaxFileSize = 0;
                if (m_iMaxFileSize == -1)
                {
                    GetMaxFileSize(ref iMaxFileSize);
                    m_iMaxFileSize = iMaxFileSize;
                }
                else
                {
                    iMaxFileSize = m_iMaxFileSize;
                }

                return iMaxFileSize;
            }
        }

        public LogListenerFile(Level logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName,
            string sLogFileSizePolicyName)
        {
            level = logLevel;
            m_sPolicySubkeyName = sPolicySubkeyName;
            m_sLogLevelPolicyName = sLogLevelPolicyName;
            m_sFileSizePolicyName = sLogFileSizePolicyName;

            UpdateLogLevelFromRegistry(sPolicySubkeyName, sLogLevelPolicyName);

            try
            {
                // Environment variables are expanded first; a name with no directory part, such as
                // app.log, is placed under the expanded %appdata%\hpqlog folder.
                m_sLogFilePath = Environment.ExpandEnvironmentVariables(sLogFileName);

                string path = Path.GetDirectoryName(m_sLogFilePath);
                if (string.IsNullOrEmpty(path))
                {
                    string logPath = Environment.ExpandEnvironmentVariables("%appdata%\\hpqlog");
                    m_sLogFilePath = logPath + "\\" + sLogFileName;
                    path = logPath;
                }

                Directory.CreateDirectory(path);
            }
            catch
            {
                // Swallow the exeception
            }

            // Rolls over a file already above the limit before any new lines are added.
            HandleMaxFileSize();
        }

        public override void WriteLine(Level severity, DateTime timeStamp, int threadId, string caller, string value)
        {
            // Size is checked only every so many lines instead of on each write: with the default
            // limit of 1024, after about 10240 lines. If no rollover happens the counter is
            // halved, so the next check comes about 5120 lines later.
            if (m_iLogCounter++ > MaxFileSize * 10)
            {
                if (HandleMaxFileSize())
                {
                    m_iLogCounter = 0;
                }
                else
                {
                    m_iLogCounter /= 2;
                }
            }

            // Each line holds the timestamp with milliseconds, the thread id as eight hex digits
            // (26 gives 0000001A), the severity padded to 11 characters, the caller and the
            // message, separated by |.
            string text = timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff")
                          + "|" + threadId.ToString("X8")
                          + "|" + severity.ToString().PadRight(11)
                          + "|" + caller
                          + "|" + value;

            try
            {
                // The file is opened and closed for every line; AppendText also re-creates it
                // after a rollover deleted it.
                using (var logStream = File.AppendText(m_sLogFilePath))
                {
                    logStream.WriteLine(text);
                }
            }
            catch
            {
                // Swallow the exception
            }
        }

        /// <summary>
        /// Returns the number after the last underscore of the name without extension, so
        /// app_0007.log gives 7, or -1 with no underscore. A non-numeric suffix throws, which
        /// HandleMaxFileSize catches per file.
        /// </summary>
        public static int GetIndexFromFileName(string sFile)
        {
            string tmpFile = Path.GetFileNameWithoutExtension(sFile);
            int pos = tmpFile.LastIndexOf("_");
            if (pos == -1)
            {
                return -1; //Didn't find character
            }
            return Convert.ToInt16(tmpFile.Substring(pos + 1));
        }

        private Boolean HandleMaxFileSize()
        {
            Boolean bFileRolledOver = false;
            try
            {
                if (File.Exists(m_sLogFilePath))
                {
                    string tmpOldestFile = string.Empty;
                    var logFile = new FileInfo(m_sLogFilePath);

                    // A limit of 0 or less disables rollover.
                    if (MaxFileSize > 0 && logFile.Length > MaxFileSize*1024)
                    {
                        // Archives match the base name, an underscore, four characters and .log,
                        // for example app_0003.log; the highest numeric index among them plus one
                        // names the next archive.
                        string[] tmpFiles = Directory.GetFiles(logFile.DirectoryName,
                            Path.GetFileNameWithoutExtension(m_sLogFilePath) + "_????.log");

                        var rollOverIndex = 0;
                        string tmpIndiceString = null;

                        foreach (string tmpFile in tmpFiles)
                        {
                            try
                            {
                                //Get the indice
                                int currentIndex = GetIndexFromFileName(tmpFile);
                                //Get Max Indice
                                if (currentIndex > rollOverIndex)
                                {
                                    rollOverIndex = currentIndex;
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore any conversion errors for bad files.
                            }
                        }

                        //Increase the indice, because this will be the next one
                        rollOverIndex++;

                        // Below 10, a new archive is named with the index padded to four digits,
                        // such as _0004. From 10 on, the matched archive with the oldest
                        // last-write time is overwritten instead, so new names stop at _0009.
                        if (rollOverIndex < 10)
                        {
                            tmpIndiceString = "000" + rollOverIndex;
                            tmpOldestFile = logFile.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(m_sLogFilePath) +
                                            "_" + tmpIndiceString + ".log";
                        }
                        else
                        {
                            //Get Oldest file
                            DateTime fileDate = File.GetLastWriteTime(tmpFiles[0]);
                            string tmpOldestFilePath = tmpFiles[0];
                            foreach (string tmpFile in tmpFiles)
                            {
                                DateTime tmpDate = File.GetLastWriteTime(tmpFile);
                                if (tmpDate.CompareTo(fileDate) < 0)
                                {
                                    fileDate = tmpDate;
                                    tmpOldestFilePath = tmpFile;
                                }
                            }

                            tmpOldestFile = tmpOldestFilePath;
                        }

                        // The current file is copied over the chosen archive and then deleted, so
                        // the next write starts a fresh file; the true return lets WriteLine reset
                        // its line counter.
                        File.Copy(m_sLogFilePath
                            , tmpOldestFile, true);
                        File.Delete(m_sLogFilePath);
                        bFileRolledOver = true;
                    }
                }
            }
            catch (Exception)
            {
                //swallow exception
            }

            return bFileRolledOver;
        }

        /// <summary>
        /// Uses the policy value only when it is a registry integer; a missing key or value,
        /// another type or any error gives 1024.
        /// </summary>
        private void GetMaxFileSize(ref int iMaxFileSize)
        {
            try
            {
                RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software\\Policies\\HP\\" + m_sPolicySubkeyName);
                if (hklm != null)
                {
                    object value = null;
                    value = hklm.GetValue(m_sFileSizePolicyName); //set in registry Policies
                    if (value != null)
                    {
                        if (value.GetType() == typeof (int))
                        {
                            iMaxFileSize = (int) value;
                        }
                        else
                        {
                            iMaxFileSize = 1024;
                        }
                    }
                    else
                    {
                        iMaxFileSize = 1024;
                    }
                    hklm.Close();
                }
                else
                {
                    iMaxFileSize = 1024;
                }
            }
            catch (Exception e)
            {
                string message = e.Message; //just a dummy statement to get around warning problem
                iMaxFileSize = 1024;
            }
        }
    }
}
