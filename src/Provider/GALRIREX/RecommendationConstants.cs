using com.hp.siam;
using com.hp.siam.attributes;
using Provider.GALRIREX.Entities;
using System.Management.Instrumentation;

namespace Provider.GALRIREX
{
    /// <summary>
    /// Represents the supporting data for the WMI recommendation provider, found in HP_ImageAssistantRecommendation.cs
    /// </summary>
    /// <remarks>
    /// This information will be displayed as metadata when this provider's WMI description is viewed
    /// </remarks>  
    public class RecommendationConstants
    {
        internal const string GalrirexReportPath = @"HP\MIK\GALRIREXReport";
        internal const string Id = "GALRIREXRecommendation";
        internal const string CorrelationId = "1a2ddbed-aa59-4cb0-b29e-c695b3a237fc";
        internal const string ProviderDescription = "HP Image Assistant Recommendation Provider";
        internal const string Publisher = "HP Inc.";
        internal const string BaseVersion = "1.0.0.1";
        internal const string Description = "Description";

        public const string ManagementQualifierDescription = "HP Image Assistant recommendations";
        public const string WmiClassName = "HP_ImageAssistantRecommendation";
    }
}
