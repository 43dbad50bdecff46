/*
 * Appends pipe-delimited log lines to a file and rotates it into numbered siblings once it grows
 * past a size cap. The cap comes from a registry policy value under
 * HKLM\Software\Policies\HP\<subkey>. The constructor resolves the path and runs a first rotation
 * check. After that, WriteLine counts lines and checks the file size only about every MaxFileSize
 * × 10 lines, using the cap cached by the MaxFileSize property. File and registry errors are
 * swallowed rather than passed to callers.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;

namespace com.hp.dfm.blackjack.provider.hep.Common.Logs
{
	public class LogListenerFile : LogListener
	{
		public LogListenerFile(Level logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName) :
            this(logLevel, sPolicySubkeyName, sLogLevelPolicyName, sLogFileName, "MaxLogSize") { }

        readonly string m_sFileSizePolicyName;
		private readonly string m_sLogFilePath;
		private int m_iLogCounter;
		readonly string m_sPolicySubkeyName;
        private int m_iMaxFileSize = -1;
        string m_sLogLevelPolicyName;

        public LogListenerFile(Level logLevel, string sPolicySubkeyName, string sLogLevelPolicyName, string sLogFileName, string sLogFileSizePolicyName)
		{
			level = logLevel;
			m_sPolicySubkeyName = sPolicySubkeyName;
            m_sLogLevelPolicyName = sLogLevelPolicyName;
            m_sFileSizePolicyName = sLogFileSizePolicyName;

            UpdateLogLevelFromRegistry(sPolicySubkeyName, sLogLevelPolicyName);

            try
            {
                m_sLogFilePath = Environment.ExpandEnvironmentVariables(sLogFileName);

                string strDir = Path.GetDirectoryName(m_sLogFilePath);
                // A bare file name has no directory part, so it is placed under %appdata%\hpqlog;
                // for example app.log becomes %appdata%\hpqlog\app.log.
                if (string.IsNullOrEmpty(strDir))
                {
                    strDir = Environment.ExpandEnvironmentVariables("%appdata%\\hpqlog");
                    m_sLogFilePath = string.Concat(strDir, "\\", sLogFileName);
                }

                Directory.CreateDirectory(strDir);
            }
            catch
            {
            }
            HandleMaxFileSize();
		}

		/// <summary>
		/// A value of -1 in m_iMaxFileSize means the cap has not been read yet. The registry is
		/// read on first use only, and the value, in kilobytes, is cached.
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

		public override void WriteLine(Level severity, DateTime timeStamp, int threadId, string caller, string value)
		{
			// With the default cap of 1024, the size is checked once the counter passes 10240.
			// After a rotation the counter restarts at 0; otherwise it is halved (10241 becomes
			// 5120), so the next check comes sooner.
			if (m_iLogCounter++ > (MaxFileSize * 10))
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

			var sLine = timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "|" +
				threadId.ToString("X8") + "|" +
				severity.ToString().PadRight(11) + "|" +
				caller + "|" +
				value;
			try
			{
				using (var sw = File.AppendText(m_sLogFilePath))
				{
					sw.WriteLine(sLine);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the number after the last underscore, for example 3 for app_0003, or -1 when
		/// there is no underscore. A non-numeric or out-of-range suffix throws, and the caller
		/// skips that file.
		/// </summary>
		public static int GetIndexFromFileName(string sFile)
		{
			var sLogFileName = Path.GetFileNameWithoutExtension(sFile);
			var nUnderscorePos = sLogFileName.LastIndexOf("_");
			if (nUnderscorePos == -1)
				return -1;
			return Convert.ToInt16(sLogFileName.Substring(nUnderscorePos + 1));

		}

		bool HandleMaxFileSize()
		{
			var bMoved = false;
			try
			{
				if (File.Exists(m_sLogFilePath))
				{
					var sNewFilePath = string.Empty;
					var fileInfo = new FileInfo(m_sLogFilePath);
					// The cap is in kilobytes, so 1024 means rotate past 1,048,576 bytes; a cap of
					// 0 or less disables rotation.
					if (MaxFileSize > 0 && fileInfo.Length > (MaxFileSize * 1024))
					{
						var files = Directory.GetFiles(fileInfo.DirectoryName, Path.GetFileNameWithoutExtension(m_sLogFilePath) + "_????.log");
						var nIndex = 0;
						string sIndex = null;
						foreach (var file in files)
						{
							try
							{
								var nNewIndex = GetIndexFromFileName(file);
								if (nNewIndex > nIndex)
								{
									nIndex = nNewIndex;
								}
							}
							catch (Exception)
							{
							}
						}
						// The next index follows the highest existing one, so files _0001 to _0003
						// give _0004. From 10 on, the oldest matching file by last write time is
						// overwritten instead.
						nIndex++;
						if (nIndex < 10)
						{
							sIndex = "000" + nIndex;
							sNewFilePath = fileInfo.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(m_sLogFilePath) + "_" + sIndex + ".log";
						}
						else
						{
							var lastWriteTime = File.GetLastWriteTime(files[0]);
							var sOldestFileName = files[0];
							foreach (var sFile in files)
							{
								var fileTime = File.GetLastWriteTime(sFile);
								if (fileTime.CompareTo(lastWriteTime) < 0)
								{
									lastWriteTime = fileTime;
									sOldestFileName = sFile;
								}
							}
							sNewFilePath = sOldestFileName;
						}
						// Copies with overwrite and then deletes, so an existing target such as
						// the oldest file is replaced. bMoved becomes true only after both steps
						// succeed.
						File.Copy(m_sLogFilePath, sNewFilePath, true);
						File.Delete(m_sLogFilePath);
						bMoved = true;
					}
				}
			}
			catch (Exception)
			{
			}
			return bMoved;
		}

		/// <summary>
		/// Uses the policy value only when it is stored as a 32-bit integer; a missing key, another
		/// value type or any error gives 1024.
		/// </summary>
		private void GetMaxFileSize(ref int iMaxFileSize)
		{
			try
			{
				RegistryKey rkPolicy;
				rkPolicy = Registry.LocalMachine.OpenSubKey(@"Software\Policies\HP\" + m_sPolicySubkeyName);
				if (rkPolicy != null)
				{
					object oValue = null;
					oValue = rkPolicy.GetValue(m_sFileSizePolicyName);
					if (oValue != null && oValue.GetType() == typeof(int))
					{
						iMaxFileSize = (int)oValue;
					}
					else
					{
						iMaxFileSize = 1024;
					}
					rkPolicy.Close();
				}
				else
				{
					iMaxFileSize = 1024;
				}

			}
			catch (Exception)
			{
				iMaxFileSize = 1024;
			}
		}
	}
}
