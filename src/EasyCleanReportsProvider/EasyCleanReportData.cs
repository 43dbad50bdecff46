/*
 * Exposes each stored sanitization report as a read-only WMI instance through the WMI provider
 * extension attributes. Both the enumerator and the bind method reload the whole XML file through
 * EasyCleanReportEntries, then wrap the entries in this class, whose constructor flattens dates,
 * times and enums into strings. The key is derived from the two DateTime tick counts, so
 * GetInstance recomputes it for each entry and matches it by string equality. No state is kept
 * between WMI calls.
 */
using System.Collections.Generic;
using System.Management.Instrumentation;

namespace EasyCleanReportsProvider
{
    /// <summary>
    /// Publishes the class under the WMI class name given here. Each [ManagementProbe] getter
    /// becomes a read-only property, and [ManagementKey] marks the property WMI uses to identify an
    /// instance.
    /// </summary>
    [ManagementEntity(Name = "HPEC"), ManagementQualifier("Description", Value = "WMI Objects for reporting of IXVEVO Easy Clean")]
    public class EasyCleanReportData
    {
        private string _easyCleanReportDataID;
        private string _hostName;

        private string _sanitizationStartDate;
        private string _sanitizationStartTime;
        private string _sanitizationEndDate;
        private string _sanitizationEndTime;

        private string _sanitizationDurationInSeconds;
        private string _sanitizationInvokedBy_UserName;

        private string _sanitizationInvocationMethod;
        private string _sanitizationTerminationMethod;

        [ManagementKey]
        public string Easy_Clean_Report_Data_ID
        {
            get
            {
                return this._easyCleanReportDataID;
            }
        }

        [ManagementProbe]
        public string Host_Name
        {
            get
            {
                return this._hostName;
            }
        }

        [ManagementProbe]
        public string Sanitization_Start_Date
        {
            get
            {
                return this._sanitizationStartDate;
            }
        }

        [ManagementProbe]
        public string Sanitization_Start_Time
        {
            get
            {
                return this._sanitizationStartTime;
            }
        }

        [ManagementProbe]
        public string Sanitization_End_Date
        {
            get
            {
                return this._sanitizationEndDate;
            }
        }

        [ManagementProbe]
        public string Sanitization_End_Time
        {
            get
            {
                return this._sanitizationEndTime;
            }
        }

        [ManagementProbe]
        public string Sanitization_Duration_In_Seconds
        {
            get
            {
                return this._sanitizationDurationInSeconds;
            }
        }

        [ManagementProbe]
        public string Sanitization_Invoked_By_User_Name
        {
            get
            {
                return this._sanitizationInvokedBy_UserName;
            }
        }

        [ManagementProbe]
        public string Sanitization_Invocation_Method
        {
            get
            {
                return this._sanitizationInvocationMethod;
            }
        }

        [ManagementProbe]
        public string Sanitization_Termination_Method
        {
            get
            {
                return this._sanitizationTerminationMethod;
            }
        }

        /// <summary>
        /// Copies an entry into string fields. A null entry leaves every field null, and an
        /// exception leaves the fields already set in place and the rest null.
        /// </summary>
        public EasyCleanReportData(EasyCleanReportEntry easyCleanReportEntry)
        {
            try
            {
                if (easyCleanReportEntry != null)
                {
                    // The key concatenates the start and end ticks with no separator, so start 100
                    // and end 250 become "100250"; GetInstance must build the key the same way to
                    // find a match.
                    this._easyCleanReportDataID = easyCleanReportEntry.SanitizationStartDateTime.Ticks.ToString()
                                                         + easyCleanReportEntry.SanitizationEndDateTime.Ticks.ToString();
                    this._hostName = easyCleanReportEntry.HostName;
                    this._sanitizationStartDate = easyCleanReportEntry.SanitizationStartDateTime.ToString("yyyy-MM-dd");
                    // Uses a 12-hour clock with the current culture's AM/PM designator, so
                    // 14:05:09 renders as 02:05:09 PM in an English culture.
                    this._sanitizationStartTime = easyCleanReportEntry.SanitizationStartDateTime.ToString("hh:mm:ss tt");
                    this._sanitizationEndDate = easyCleanReportEntry.SanitizationEndDateTime.ToString("yyyy-MM-dd");
                    this._sanitizationEndTime = easyCleanReportEntry.SanitizationEndDateTime.ToString("hh:mm:ss tt");
                    this._sanitizationDurationInSeconds = easyCleanReportEntry.SanitizationDuration;
                    this._sanitizationInvokedBy_UserName = easyCleanReportEntry.SanitizationInvokedBy_UserName;
                    // Enum ToString yields the member name, such as KEYBOARD_SHORTCUT_COMBINATION,
                    // not its number.
                    this._sanitizationInvocationMethod = easyCleanReportEntry.SanitizationInvocationMethod.ToString();
                    this._sanitizationTerminationMethod = easyCleanReportEntry.SanitizationTerminationMethod.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// WMI calls this to list instances. If the file is missing or unreadable, the reader
        /// returns null, reading its list throws inside the try, and an empty collection is
        /// returned.
        /// </summary>
        [ManagementEnumerator]
        public static System.Collections.IEnumerable GetInstances()
        {
            List<EasyCleanReportData> wmiEasyCleanReportDataInstances = new List<EasyCleanReportData>();

            try
            {
                var list_easyCleanReportEntries = EasyCleanReportEntries.GetAllEasyCleanReportEntries().ListEasyCleanReportEntry;

                foreach (var easyCleanReportEntry in list_easyCleanReportEntries)
                {
                    wmiEasyCleanReportDataInstances.Add(new EasyCleanReportData(easyCleanReportEntry));
                }
            }
            catch
            {

            }

            return wmiEasyCleanReportDataInstances;
        }

        /// <summary>
        /// WMI calls this with a key value. It rereads the file and returns the first entry whose
        /// recomputed key matches, otherwise it throws InstanceNotFoundException.
        /// </summary>
        [ManagementBind]
        public static EasyCleanReportData GetInstance([ManagementName("Easy_Clean_Report_Data_ID")] string sInstanceId)
        {
            var list_easyCleanReportEntries = EasyCleanReportEntries.GetAllEasyCleanReportEntries().ListEasyCleanReportEntry;

            foreach (var easyCleanReportEntry in list_easyCleanReportEntries)
            {
                if (easyCleanReportEntry.SanitizationStartDateTime.Ticks.ToString()
                    + easyCleanReportEntry.SanitizationEndDateTime.Ticks.ToString() == sInstanceId)
                {
                    return new EasyCleanReportData(easyCleanReportEntry);
                }
            }

            throw new InstanceNotFoundException();
        }
    }
}
