/*
 * Constant identity and description values read by the summary provider's attributes and qualifier
 * text; WmiClassName is the name under which its instances are published.
 */
namespace Provider.GALRIREX
{
    /// <summary>
    /// Represents the constants for the WMI summary provider, found in HP_ImageAssistantSummary.cs.
    /// </summary>
    public class SummaryConstants
    {
        internal const string Id = "GALRIREXSummary";
        /// <summary>
        /// Also returned by the summary provider's ID property.
        /// </summary>
        internal const string CorrelationId = "607ae449-aaa7-4112-978e-9dd6fffcf1a5";
        internal const string ProviderDescription = "HP Image Assistant Summary Provider";
        internal const string Publisher = "HP Inc.";
        internal const string BaseVersion = "1.0.0.1";
        internal const string Description = "Description";

        public const string ManagementQualifierDescription = "HP Image Assistant Summary Data";
        public const string WmiClassName = "HP_ImageAssistantSummary";
    }
}
