/*
 * Plain data classes that Json.NET fills from the report file. The wrapper holds one report
 * object, which carries device-level status fields and a list of recommendations. Each
 * recommendation may also carry the result of its remediation.
 */
using System;
using System.Collections.Generic;
namespace Provider.GALRIREX.Entities
{
    public class Remediation
    {
        public string RemediationId { get; set; }
        /// <summary>
        /// Non-nullable, so an absent JSON value leaves DateTime.MinValue; the remediation provider
        /// formats it as an invariant-culture string.
        /// </summary>
        public DateTime Date { get; set; }
        public string Status { get; set; }
        public string ReturnCode { get; set; }
        public string ReturnDescription { get; set; }
    }

    public class Recommendation
    {
        public string RecommendationId { get; set; }
        public string Name { get; set; }
        public string RecommendationValue { get; set; }
        public string SoftPaqID { get; set; }
        public string SSMCompliant { get; set; }
        public string DPBCompliant { get; set; }
        public string Url { get; set; }
        public string ReleaseNotesUrl { get; set; }
        public string MetadataUrl { get; set; }
        /// <summary>
        /// The summary provider parses this text with Enum.Parse against RecommendationSeverity,
        /// and the recommendation provider exposes it unchanged.
        /// </summary>
        public string Severity { get; set; }
        public IList<object> Source { get; set; }
        public string Comments { get; set; }
        public Remediation Remediation { get; set; }
    }

    public class GALRIREX
    {
        public string DeviceHealthCode { get; set; }
        public DateTime LastAnalyzedDate { get; set; }
        public string BIOSSetupSecurity { get; set; }
        public string GALRIREXOperation { get; set; }
        public string ExitCode { get; set; }
        public string LastOperation { get; set; }
        public string LastOperationStatus { get; set; }
        public string LastOperationStatusDesc { get; set; }
        public IList<Recommendation> Recommendations { get; set; }
    }

    public class GALRIREXData
    {
        /// <summary>
        /// Json.NET binds the top-level JSON key to this property by name, matching
        /// case-insensitively by default.
        /// </summary>
        public GALRIREX GALRIREX { get; set; }
    }
}
