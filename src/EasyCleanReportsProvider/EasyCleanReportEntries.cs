/*
 * Deserializes the whole report file from disk into a list of EasyCleanReportEntry objects,
 * reading it fresh on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EasyCleanReportsProvider
{
    public class EasyCleanReportEntries
    {
        private List<EasyCleanReportEntry> _listEasyCleanReportEntry;

        /// <summary>
        /// Expects the entries wrapped in an EasyCleanReportEntryList element, with one
        /// EasyCleanReportEntry element per item.
        /// </summary>
        [XmlArray("EasyCleanReportEntryList"), XmlArrayItem(typeof(EasyCleanReportEntry))]
        public List<EasyCleanReportEntry> ListEasyCleanReportEntry
        {
            get
            {
                return this._listEasyCleanReportEntry;
            }

            set
            {
                this._listEasyCleanReportEntry = value;
            }
        }

        public EasyCleanReportEntries()
        {           
            this._listEasyCleanReportEntry = new List<EasyCleanReportEntry>();
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing, unreadable or not valid for
        /// this type, since the bare catch swallows every exception.
        /// </summary>
        public static EasyCleanReportEntries GetAllEasyCleanReportEntries()
        {
            EasyCleanReportEntries easyCleanReportEntries = null;

            try
            {
                // Builds the path by expanding %PROGRAMDATA% and appending the folder, a backslash
                // and the file name, giving a path such as
                // C:\ProgramData\<folder>\EasyCleanReportingEntries.xml.
                using (XmlReader reader = XmlReader.Create(Environment.ExpandEnvironmentVariables(Constants.PROGRAM_DATA_PATH) + 
                    Constants.EASY_CLEAN_REPORT_DATA_FILE_PATH + 
                    @"\" + Constants.EASY_CLEAN_REPORT_DATA_FILE_NAME))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(EasyCleanReportEntries));
                    easyCleanReportEntries = (EasyCleanReportEntries)xmlSerializer.Deserialize(reader);
                }
            }
            catch
            {

            }

            return easyCleanReportEntries;            
        }
    }
}
