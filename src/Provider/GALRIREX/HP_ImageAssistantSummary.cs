/*
 * Publishes one summary WMI instance per report, keyed by DeviceHealthCode. Each instance holds
 * the report's header fields plus counts derived from its recommendations. The constructor walks
 * the recommendation list once, classifying each entry by parsed severity and by whether its
 * remediation reports INSTALL_COMPLETED. It adds up per-severity totals, successes, failures and
 * action-required counts, and from those derives PostRemediationDeviceHealthStatus as Good, Fair
 * or Poor. Enumeration yields at most one instance, and bind succeeds only when the key equals the
 * report's health code.
 */
using com.hp.siam;
using com.hp.siam.attributes;
using Provider.GALRIREX.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Instrumentation;

namespace Provider.GALRIREX
{
    /// <summary>
    /// HP_ImageAssistantSummary
    /// </summary>
    /// <exception cref="InstanceNotFoundException">The object was not found.</exception>
    [SiamProvider(CorrelationID = SummaryConstants.CorrelationId, Version = SummaryConstants.BaseVersion, ID = SummaryConstants.Id, Description = SummaryConstants.ProviderDescription, Publisher = SummaryConstants.Publisher, SupportsRollback = false)]
    [ManagementEntity(Name = SummaryConstants.WmiClassName, Singleton = false)]
    [ManagementQualifier(SummaryConstants.Description, Value = SummaryConstants.ManagementQualifierDescription)]
    public class HP_ImageAssistantSummary : SiamInstanceService<GALRIREX.Entities.GALRIREX>
    {
        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Provider ID - remains the same as long as the interface does not change")]
        public override String ID => SummaryConstants.CorrelationId;

        [ManagementProbe]
        [ManagementQualifier(SummaryConstants.Description, Value = "HP Image Assistant summary provider: exposes HP Image Assistant analysis/installation summary")]
        public override String Description => SummaryConstants.ProviderDescription;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "HP Inc.")]
        public override string Publisher => SummaryConstants.Publisher;

        /// <summary>
        /// The report's health code serves as the key; bind compares it with ordinal string
        /// equality.
        /// </summary>
        [ManagementKey, ManagementQualifier(SummaryConstants.Description, Value = "Unique ID for this instance")]
        public string DeviceHealthCode { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Bios security setup status")]
        public string BIOSSetupSecurity { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Type of GALRIREX operation performed")]
        public string GALRIREXOperation { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Exit code")]
        public string ExitCode { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Last operation performed")]
        public string LastOperation { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Status of last operation performed")]
        public string LastOperationStatus { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Status of last operation performed")]
        public string LastOperationStatusDesc { get; }

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Last analysis date")]
        public string LastAnalyzedDate { get; }

        /// <summary>
        /// All counters start at zero and are raised only by the constructor loop.
        /// </summary>
        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Critical recommendations count")]
        public int CriticalRecommendationsCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Recommended recommendations count")]
        public int RecommendedRecommendationsCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Installation success count")]
        public int TotalInstallationsSuccessCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Critical installation success count")]
        public int CriticalInstallationsSuccessCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Critical installation failure count")]
        public int CriticalInstallationsFailureCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Recommended installation success count")]
        public int RecommendedInstallationsSuccessCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Recommended installation failure count")]
        public int RecommendedInstallationsFailureCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Action required for critical installation count")]
        public int CriticalActionRequiredCount { get; } = 0;

        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Action required for recommended installation count")]
        public int RecommendedActionRequiredCount { get; } = 0;

        /// <summary>
        /// Starts at Good, so a report with no recommendations, or none that has a severity, is
        /// reported as Good.
        /// </summary>
        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Device health status code post remediation")]
        public int PostRemediationDeviceHealthStatus { get; } = (int)DeviceHealthStatus.Good;

        /// <summary>
        /// Counts every entry with a severity whose remediation is not INSTALL_COMPLETED, whichever
        /// severity case matched or not.
        /// </summary>
        [ManagementProbe, ManagementQualifier(SummaryConstants.Description, Value = "Remediation failure count")]
        public int FailedToRemediateCount { get; } = 0;

        /// <summary>
        /// Collection of Summary Instances.
        /// Gets the health check.
        /// </summary>
        /// <returns>The HP Image Assistant Summary instances</returns>
        [ManagementEnumerator]
        public static IEnumerable Instances()
        {
            // Read errors are caught inside GetGALRIREXReportSummary, but the constructor below
            // runs outside any try, so an Enum.Parse failure on a severity or status string
            // propagates to the enumerating caller.
            GALRIREX.Entities.GALRIREX data = GetGALRIREXReportSummary();
            // A missing report yields no instance rather than an all-zero summary.
            if (data != null)
            {
                yield return new HP_ImageAssistantSummary(data);
            }
        }

        [ManagementBind]
        public static HP_ImageAssistantSummary Instance([ManagementName("DeviceHealthCode")] string deviceHealthCode)
        {
            try
            {
                GALRIREX.Entities.GALRIREX data = GetGALRIREXReportSummary();
                // Ordinal comparison; a null key matches a report whose health code is also null.
                if (data != null && data.DeviceHealthCode == deviceHealthCode)
                {
                    return new HP_ImageAssistantSummary(data);
                }
            }
            catch (Exception ex)
            {
                // Parse failures from the constructor land here too, so a bad severity or status
                // string makes bind report not found.
                logger.error(ex.Message);
            }
            throw new InstanceNotFoundException();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="HP_ImageAssistantSummary"/> class.
        /// </summary>
        public HP_ImageAssistantSummary(GALRIREX.Entities.GALRIREX instanceData) : base(instanceData)
        {
            DeviceHealthCode = instanceData.DeviceHealthCode;
            LastAnalyzedDate = instanceData.LastAnalyzedDate.ToString(CultureInfo.InvariantCulture);
            BIOSSetupSecurity = instanceData.BIOSSetupSecurity;
            GALRIREXOperation = instanceData.GALRIREXOperation;
            ExitCode = instanceData.ExitCode;
            LastOperation = instanceData.LastOperation;
            LastOperationStatus = instanceData.LastOperationStatus;
            LastOperationStatusDesc = instanceData.LastOperationStatusDesc;

            // A missing list is treated as empty.
            foreach (var recommendation in instanceData.Recommendations ?? new List<Recommendation>())
            {
                // Entries with a null or empty severity are skipped entirely and affect no counter
                // or the health status.
                if (!string.IsNullOrEmpty(recommendation.Severity))
                {
                    // Computed before the switch, so the per-severity counters and the total
                    // counters use the same result.
                    var status = GetRemediationStatus(recommendation.Remediation);
                    // Enum.Parse is case-sensitive here and also accepts numeric text, so "2" maps
                    // to RECOMMENDED, while an unknown name throws ArgumentException. A numeric
                    // value that names no member matches no case and reaches only the total
                    // counters below.
                    switch (Enum.Parse(typeof(RecommendationSeverity), recommendation.Severity))
                    {
                        // Example: two CRITICAL entries, one with a completed remediation that has
                        // an id and one with no remediation, give critical count 2, success 1,
                        // failure 1 and action-required 1.
                        case RecommendationSeverity.CRITICAL:
                            CriticalRecommendationsCount++;
                            if (status)
                            {
                                CriticalInstallationsSuccessCount++;
                            }
                            else
                            {
                                CriticalInstallationsFailureCount++;
                            }
                            // Action-required means never remediated, that is no remediation
                            // object or no id; a remediation with an id but a failed status counts
                            // only as a failure.
                            if (recommendation.Remediation == null || string.IsNullOrEmpty(recommendation.Remediation.RemediationId))
                                CriticalActionRequiredCount++;
                            break;
                        case RecommendationSeverity.RECOMMENDED:
                        // Routine-release entries are folded into the recommended counters.
                        case RecommendationSeverity.RELEASE_TYPE_ROUTINE:
                            RecommendedRecommendationsCount++;
                            if (status)
                            {
                                RecommendedInstallationsSuccessCount++;
                            }
                            else
                            {
                                RecommendedInstallationsFailureCount++;
                            }
                            if (recommendation.Remediation == null || string.IsNullOrEmpty(recommendation.Remediation.RemediationId))
                                RecommendedActionRequiredCount++;
                            break;
                    }
                    // These totals cover every entry with a parsed severity, whether or not a case
                    // matched.
                    if (status)
                    {
                        TotalInstallationsSuccessCount++;
                    }
                    else
                    {
                        FailedToRemediateCount++;
                    }
                }
                // Checked after each entry, and since the counts only grow, Poor once set stays
                // set and Fair is never reset to Good, so the final value matches the full counts.
                // A critical shortfall takes precedence over a recommended one. Example: critical
                // 2 of 2 installed and recommended 1 of 3 installed gives Fair.
                if (CriticalInstallationsSuccessCount < CriticalRecommendationsCount)
                {
                    PostRemediationDeviceHealthStatus = (int)DeviceHealthStatus.Poor;
                }
                else if (RecommendedInstallationsSuccessCount < RecommendedRecommendationsCount)
                {
                    PostRemediationDeviceHealthStatus = (int)DeviceHealthStatus.Fair;
                }
            }
        }

        /// <summary>
        /// True only for a remediation whose status parses to INSTALL_COMPLETED, by name or as "0".
        /// A null remediation or an empty status gives false, and an unknown status name throws
        /// from Enum.Parse.
        /// </summary>
        private bool GetRemediationStatus(Remediation remediation)
        {
            if (remediation != null && !string.IsNullOrEmpty(remediation.Status))
                switch (Enum.Parse(typeof(RemediationStatus), remediation.Status))
                {
                    case RemediationStatus.INSTALL_COMPLETED:
                        return true;
                }
            return false;
        }

        private static GALRIREX.Entities.GALRIREX GetGALRIREXReportSummary()
        {
            try
            {
                // Exceptions from locating, reading or deserializing the report are logged and
                // turned into null, which both callers treat as no report.
                return Common.GetGALRIREXReportData();
            }
            catch (Exception ex)
            {
                logger.error(ex.Message);
            }
            return null;
        }
    }

    /// <summary>
    /// The DeviceHealth Status values.
    /// </summary>
    public enum DeviceHealthStatus
    {
        /// <summary>
        /// Values reported through PostRemediationDeviceHealthStatus; the constructor assigns Good,
        /// Fair or Poor but never NoData.
        /// </summary>
        NoData = 0,
        Good = 1,
        Fair = 6,
        Poor = 7
    }
    /// <summary>
    ///  Describes type of remediation status.
    /// </summary>
    public enum RemediationStatus
    {
        /// <summary>
        /// Names must equal the report's status text exactly for Enum.Parse to succeed; only
        /// INSTALL_COMPLETED counts as a success.
        /// </summary>
        INSTALL_COMPLETED = 0,
        INSTALL_UNKNOWN = 1,
        INSTALL_TIMED_OUT = 2,
        INSTALL_SILENT_INSTALL_NOT_SUPPORTED = 3,
        INSTALL_SKIPPED_NO_INSTALL_CMD = 4,
        INSTALL_PREREQ_NOT_MET = 5,
        INSTALL_SKIPPED_BEAM_ENABLED = 6
    }
    /// <summary>
    /// Describes type of recommendation settings.
    /// </summary>
    public enum RecommendationSeverity
    {
        /// <summary>
        /// Names must equal the report's severity text; RELEASE_TYPE_ROUTINE and RECOMMENDED share
        /// the same counters.
        /// </summary>
        CRITICAL = 0,
        RELEASE_TYPE_ROUTINE = 1,
        RECOMMENDED = 2
    }
}
