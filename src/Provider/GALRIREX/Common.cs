/*
 * Finds the report JSON under the ProgramData folder and deserializes it into the report entity;
 * all three WMI providers call this to get their data.
 */
using Newtonsoft.Json;
using Provider.GALRIREX.Entities;
using System;
using System.IO;

namespace Provider.GALRIREX
{
    /// <summary>
    /// Holds common WMI provider utility methods
    /// </summary>
    public class Common
    {       
        /// <summary>
        /// Method to get data from GALRIREX recommendations file
        /// </summary>
        /// <returns>GALRIREX Data</returns>
        public static GALRIREX.Entities.GALRIREX GetGALRIREXReportData()
        {
            string programDataFolderPath = Environment.GetEnvironmentVariable("programdata") ?? "C:\\ProgramData";
            // Directory.GetFiles throws if the report folder is absent, and callers catch and log
            // that. Only the first *.json path returned is read, and the listing order is not
            // guaranteed.
            string[] reportFiles = Directory.GetFiles(Path.Combine(programDataFolderPath, RecommendationConstants.GalrirexReportPath), "*.json");
            if (reportFiles.Length > 0)
            {
                var galrirexReport = File.ReadAllText(reportFiles[0]);
                if (!string.IsNullOrEmpty(galrirexReport))
                {
                    return JsonConvert.DeserializeObject<GALRIREXData>(galrirexReport).GALRIREX;
                }
            }
            // Null when no JSON file exists or the file text is empty.
            return null;
        }
    }
}
