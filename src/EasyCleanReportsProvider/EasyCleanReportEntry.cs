/*
 * Defines one sanitization record in the form XmlSerializer reads it. Each public read/write
 * property maps to an element named after it, and the parameterless constructor lets the
 * serializer create instances. EasyCleanReportData later turns these values into WMI strings.
 */
using System;

namespace EasyCleanReportsProvider
{
    [Serializable]
    public class EasyCleanReportEntry
    {
        private string _hostName;
        /// <summary>
        /// Elements absent from the XML keep their defaults, here DateTime.MinValue, whose tick
        /// count of 0 then feeds the WMI key.
        /// </summary>
        private DateTime _sanitizationStartDateTime;
        private DateTime _sanitizationEndDateTime;
        /// <summary>
        /// Kept as a string and passed to WMI unchanged; nothing here checks it against the start
        /// and end times.
        /// </summary>
        private string _sanitizationDuration;
        private string _sanitizationInvokedBy_UserName;
        /// <summary>
        /// Serialized by enum member name. An absent element leaves the value 0,
        /// START_MENU_OR_TILE_OR_TASKBAR, and the termination method likewise defaults to
        /// APP_WINDOW_CLOSED_WITH_EXTERNAL_MOUSE.
        /// </summary>
        private SanitizationInvocationMethods _sanitizationInvocationMethod;
        private SanitizationTerminationMethods _sanitizationTerminationMethod;

        public string HostName
        {
            get
            {
                return this._hostName;
            }
            set
            {
                this._hostName = value;
            }
        }

        public DateTime SanitizationStartDateTime
        {
            get
            {
                return this._sanitizationStartDateTime;
            }
            set
            {
                this._sanitizationStartDateTime = value;
            }
        }

        public DateTime SanitizationEndDateTime
        {
            get
            {
                return this._sanitizationEndDateTime;
            }
            set
            {
                this._sanitizationEndDateTime = value;
            }
        }

        public string SanitizationDuration
        {
            get
            {
                return this._sanitizationDuration;
            }
            set
            {
               this._sanitizationDuration = value;
            }
        }

        public string SanitizationInvokedBy_UserName
        {
            get
            {
                return this._sanitizationInvokedBy_UserName;
            }
            set
            {
                this._sanitizationInvokedBy_UserName = value;
            }
        }

        public SanitizationInvocationMethods SanitizationInvocationMethod
        {
            get
            {
                return this._sanitizationInvocationMethod;
            }
            set
            {
                this._sanitizationInvocationMethod = value;
            }
        }

        public SanitizationTerminationMethods SanitizationTerminationMethod
        {
            get
            {
                return this._sanitizationTerminationMethod;
            }
            set
            {
                this._sanitizationTerminationMethod = value;
            }
        }

        /// <summary>
        /// Required by XmlSerializer, which then fills the properties through their setters.
        /// </summary>
        public EasyCleanReportEntry()
        {

        }
    }
}
