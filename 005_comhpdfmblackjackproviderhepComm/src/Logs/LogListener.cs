using Microsoft.Win32;
using System;

namespace  com.hp.dfm.blackjack.provider.hep.Common.Logs
{
	public abstract class LogListener
	{
		public abstract void WriteLine(Level severity, DateTime timeStamp, int threadId, string caller, string value);
		public Level level = Level.Information;
		/// <summary>
		/// An absent key, an absent value, a non-string value or an unparsable name all leave the
		/// current level unchanged. Parsing ignores case.
		/// </summary>
		protected void UpdateLogLevelFromRegistry(string sPolicySubkeyName, string sLogLevelPolicyName)
		{
			try
			{
				RegistryKey rkPolicy;
				rkPolicy = Registry.LocalMachine.OpenSubKey(@"Software\Policies\HP\" + sPolicySubkeyName);
				if (rkPolicy != null)
				{
					// read log level
					object oValue;
					oValue = rkPolicy.GetValue(sLogLevelPolicyName);
					if ((oValue != null) && (oValue.GetType() == typeof(string)))
					{
						level = (Level)(Enum.Parse(typeof(Level), (string)oValue, true));
					}
				}
			}
			catch
			{
			}
		}
	}
}
