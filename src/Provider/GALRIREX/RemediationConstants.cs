namespace Provider.GALRIREX
{
    /// <summary>
    /// Represents the supporting data for the WMI remediation provider, found in HP_ImageAssistantRemediation.cs
    /// </summary>
    /// <remarks>
    /// This information will be displayed as metadata when this provider's WMI description is viewed
    /// </remarks>
    public class RemediationConstants
    {
        internal const string Id = "GALRIREXRemediation";
        internal const string CorrelationId = "230bf397-24a0-4966-9e5d-ad93758a713b";
        internal const string ProviderDescription = "HP Image Assistant Remediation Provider";
        internal const string Publisher = "HP Inc.";
        internal const string BaseVersion = "1.0.0.1";
        internal const string Description = "Description";

        public const string ManagementQualifierDescription = "HP Image Assistant Remediation Results";
        public const string WmiClassName = "HP_ImageAssistantRemediation";
    }
}
