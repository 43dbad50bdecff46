using System;
using System.IO;
using System.IO.Compression;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Logs
{
    public abstract class LogListener
    {
        //  - The method used to write to the log is left to the concrete subclasses.
        //  - the timestamp is handled outside.
        //  - the WriteLine method in this case, like the TextWriter.WriteLine method 
        //    will perform a flush for subclasses that are doing buffered IO.
        public abstract void WriteLine(Level severity, DateTime timeStamp, int threadId, string caller, string value);

        public Level level = Level.Information;  //  default, but can be changed by registry or property. 

        protected void UpdateLogLevelFromRegistry(string sPolicySubkeyName, string sLogLevelPolicyName)
        {
            try
            {
                Microsoft.Win32.RegistryKey policyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Policies\HP\" + sPolicySubkeyName);
                if (policyKey != null)
                {
                    object oVal = null;
                    oVal = policyKey.GetValue(sLogLevelPolicyName);
                    if ((oVal != null) && (oVal.GetType() == typeof(string)))
                    {
                        level = (Level)Enum.Parse(typeof(Level), (string)oVal, true);
                    }
                    policyKey.Close();
                }
            }
            catch
            {
                // Ignore
            }
        }
    }

}
