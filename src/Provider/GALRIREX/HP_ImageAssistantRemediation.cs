/*
 * Exposes the remediation results nested inside recommendations as WMI instances, keyed by
 * RemediationId. GetRemediationResults rereads the report on each call and collects every non-null
 * Remediation in list order, skipping recommendations that have none. Enumeration and bind both
 * start from that list. Read errors are logged and give an empty result, and a bind with no match
 * throws InstanceNotFoundException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.hp.siam;
using com.hp.siam.attributes;
using Provider.GALRIREX.Entities;
using System.Management.Instrumentation;
using Newtonsoft.Json;

namespace Provider.GALRIREX
{
    /// <summary>
    /// HP_ImageAssistantRemediation
    /// </summary>
    /// <exception cref="InstanceNotFoundException">The object was not found.</exception>
    [SiamProvider(CorrelationID = RemediationConstants.CorrelationId, Version = RemediationConstants.BaseVersion, ID = RemediationConstants.Id, Description = RemediationConstants.ProviderDescription, Publisher = RemediationConstants.Publisher, SupportsRollback = false)]
    [ManagementEntity(Name = RemediationConstants.WmiClassName, Singleton = false)]
    [ManagementQualifier(RemediationConstants.Description, Value = RemediationConstants.ManagementQualifierDescription)]
    public class HP_ImageAssistantRemediation : SiamInstanceService<Remediation>
    {
        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "Provider ID - remains the same as long as the interface does not change")]
        public override String ID => RemediationConstants.CorrelationId;

        [ManagementProbe]
        [ManagementQualifier(RemediationConstants.Description, Value = "HP Image Assistant remediation Provider: exposes HP Image Assistant remediation results for a supported HP device")]
        public override String Description => RemediationConstants.ProviderDescription;

        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "HP Inc.")]
        public override string Publisher => RemediationConstants.Publisher;

        /// <summary>
        /// Key used by Instance; remediations with a null or duplicate id are still yielded by
        /// Instances.
        /// </summary>
        [ManagementKey, ManagementQualifier(RemediationConstants.Description, Value = "Unique ID for this instance")]
        public string RemediationId { get; }

        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "Remediation Status")]
        public string Status { get; }

        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "Remediation return code")]
        public string ReturnCode { get; }

        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "Remediation return code description")]
        public string ReturnDescription { get; }

        /// <summary>
        /// Published as a string rather than a DateTime; the constructor fixes its format.
        /// </summary>
        [ManagementProbe, ManagementQualifier(RemediationConstants.Description, Value = "The date and time the remediation was performed, including time zone information")]
        public string Date { get; }

        
        /// <summary>
        /// Initializes a new instance of the <see cref="HP_ImageAssistantRemediation"/> class.
        /// </summary>
       public HP_ImageAssistantRemediation(Remediation instanceData) : base(instanceData)
        {
                RemediationId = instanceData.RemediationId;
                ReturnCode = instanceData.ReturnCode;
                ReturnDescription = instanceData.ReturnDescription;
                Status = instanceData.Status;
                // The invariant culture's general pattern is MM/dd/yyyy HH:mm:ss whatever the
                // machine locale, so consumers see the same layout on every system.
                Date = instanceData.Date.ToString(CultureInfo.InvariantCulture);         
        }

        /// <summary>
        /// Collection of Remediation results
        /// </summary>
        /// <returns>The HP Image Assistant remediation instances.</returns>
        [ManagementEnumerator]
        public static IEnumerable Instances()
        {
            // Deferred iterator: the report is read only when enumeration begins, and once per
            // pass.
            foreach (var remediation in GetRemediationResults())
            {
                yield return CreateRemediationEntity(remediation);
            }
        }

        [ManagementBind]
        public static HP_ImageAssistantRemediation Instance([ManagementName("RemediationId")] string remediationId)
        {
            try
            {
                // Ordinal equality; the first match wins, and a null key matches a remediation
                // whose id is null.
                foreach (var remediation in GetRemediationResults().Where(remediation => remediation.RemediationId == remediationId))
                {
                    return CreateRemediationEntity(remediation);
                }
            }
            catch (Exception ex)
            {
                logger.error(ex.Message);
            }
            // Reached when nothing matches, including when the report is absent or has no
            // remediations.
            throw new InstanceNotFoundException();
        }

        /// <summary>
        /// Creates a new remediation entity.
        /// </summary>
        /// <returns>The remediation entity.</returns>
        /// <param name="remediation">An instance of Remediation object/array.</param>
        private static HP_ImageAssistantRemediation CreateRemediationEntity(Remediation remediation)
        {
            return new HP_ImageAssistantRemediation(remediation);
        }

        /// <summary>
        /// Works with Common to Call Utility Method to get Remediation Result Data
        /// </summary>
        /// <returns>List of remediation results</returns>
        private static List<Remediation> GetRemediationResults()
        {
            // Created before the try, so entries added before an exception in the loop are still
            // returned.
            List<Remediation> result = new List<Remediation>();
            try
            {
                GALRIREX.Entities.GALRIREX data = Common.GetGALRIREXReportData();
                if (data?.Recommendations != null && data.Recommendations.Count > 0)
                {
                    foreach (var recommendation in data.Recommendations)
                    {
                        // Recommendations without a remediation contribute nothing; no placeholder
                        // instance is created for them.
                        if (recommendation.Remediation != null)
                        {
                            // Adds the Remediation objects from the deserialized report directly,
                            // in recommendation order.
                            result.Add(recommendation.Remediation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.error(ex.Message);
            }
            return result;
        }
    }
}
