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
            string programdDataFolderPath = Environment.GetEnvironmentVariable("programdata") ?? "C:\\ProgramData";
            string[] recommendationsFolderPath = Directory.GetFiles(Path.Combine(programdDataFolderPath, RecommendationConstants.GalrirexReportPath), "*.json");
            if (recommendationsFolderPath.Length > 0)
            {
                var galrirexReport = File.ReadAllText(recommendationsFolderPath[0]);
                if (!string.IsNullOrEmpty(galrirexReport))
                {
                    GALRIREX.Entities.GALRIREX galrirexData = JsonConvert.DeserializeObject<GALRIREXData>(galrirexReport).GALRIREX;
                    return galrirexData;
                }
            }
            return null;
        }
    }
}
