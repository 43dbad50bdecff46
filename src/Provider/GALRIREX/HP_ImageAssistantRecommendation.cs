/*
 * Exposes each recommendation in the report as one WMI instance, keyed by RecommendationId.
 * Enumeration and bind both reread the report through GetRecommendations on every call, so
 * instances follow the file as it is at query time; nothing is cached between calls. Each instance
 * copies the string fields of one Recommendation in its constructor and passes that entity to the
 * base service. Read failures are logged and give an empty set, and a bind that finds no match
 * throws InstanceNotFoundException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.hp.siam;
using com.hp.siam.attributes;
using Provider.GALRIREX.Entities;
using System.Management.Instrumentation;
namespace Provider.GALRIREX
{
    /// <summary>
    /// HP_ImageAssistantRecommendation
    /// </summary>
    /// <exception cref="InstanceNotFoundException">The object was not found.</exception>
    [SiamProvider(CorrelationID = RecommendationConstants.CorrelationId, Version = RecommendationConstants.BaseVersion, ID = RecommendationConstants.Id, Description = RecommendationConstants.ProviderDescription, Publisher = RecommendationConstants.Publisher, SupportsRollback = false)]
    [ManagementEntity(Name = RecommendationConstants.WmiClassName, Singleton = false)]
    [ManagementQualifier(RecommendationConstants.Description, Value = RecommendationConstants.ManagementQualifierDescription)]
    public class HP_ImageAssistantRecommendation : SiamInstanceService<Recommendation>
    {
        /// <summary>
        /// ID, Description and Publisher come from RecommendationConstants and are identical for
        /// every instance.
        /// </summary>
        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "Provider ID - remains the same as long as the interface does not change")]
        public override String ID => RecommendationConstants.CorrelationId;

        [ManagementProbe]
        [ManagementQualifier(RecommendationConstants.Description, Value = "HP Image Assistant recommendation Provider: exposes HP Image Assistant recommendations for a supported HP device")]
        public override String Description => RecommendationConstants.ProviderDescription;

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "HP Inc.")]
        public override string Publisher => RecommendationConstants.Publisher;

        /// <summary>
        /// Key for bind: Instance matches it against the report by exact, case-sensitive string
        /// equality.
        /// </summary>
        [ManagementKey, ManagementQualifier(RecommendationConstants.Description, Value = "Unique ID for this instance")]
        public string RecommendationId { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "Name of the softpaq")]
        public string Name { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "Recommendation severity")]
        public string Severity { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "The recommended value. This may be a version string or a setting value, depending on the Component")]
        public string RecommendationValue { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "The softpaq id. May be NULL where not applicable")]
        public string SoftPaqID { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "The softpaq download URL. May be NULL where not applicable")]
        public string Url { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "SSM compliance flag. May be null where not applicable")]
        public string SSMCompliant { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "DPB compliance flag. May be null where not applicable")]
        public string DPBCompliant { get; }
        
        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "The softpaq release notes URL. May be NULL where not applicable")]
        public string ReleaseNotesUrl { get; }
        
        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "The softpaq CVA  URL. May be NULL where not applicable")]
        public string MetadataUrl { get; }

        [ManagementProbe, ManagementQualifier(RecommendationConstants.Description, Value = "Any additional comments associated with this recommendation. May be NULL where not applicable")]
        public string Comments { get; }

        /// <summary>
        /// Collection of Recommendation Instances
        /// </summary>
        /// <returns>The instances.</returns>
        [ManagementEnumerator]
        public static IEnumerable Instances()
        {
            // Because this is an iterator, the report is not read until the caller starts
            // enumerating, and then only once for the whole pass.
            foreach (var hpImageAssistantRecommendation in GetRecommendations())
            {
                yield return CreateRecommendationEntity(hpImageAssistantRecommendation);
            }
        }

        [ManagementBind]
        public static HP_ImageAssistantRecommendation Instance([ManagementName("RecommendationId")] string recommendationId)
        {
            try
            {
                // Returns on the first recommendation whose id equals the key by ordinal
                // comparison, so with duplicate ids later entries are never reached. A null key
                // matches an entry whose id is also null.
                foreach (var recommendation in GetRecommendations().Where(recommendation => recommendation.RecommendationId == recommendationId))
                {
                    return CreateRecommendationEntity(recommendation);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the exception is then replaced by the not-found
                // exception below, so to the caller an error looks like a missing instance.
                logger.error(ex.Message);
            }
            // Reached when no id matches, including when the report is missing, empty or
            // unreadable.
            throw new InstanceNotFoundException();
        }
        /// <summary>
        /// Creates a new recommendation entity.
        /// </summary>
        /// <returns>The recommendation entity.</returns>
        /// <param name="recommendation">An instance of Recommendation object/array.</param>
       private static HP_ImageAssistantRecommendation CreateRecommendationEntity(Recommendation recommendation)
        {
            return new HP_ImageAssistantRecommendation(recommendation);
        }
        /// <summary>
        /// Return list of Recommendation Instances
        /// </summary>
        /// <returns>List of recommendations</returns>
        private static IList<Recommendation> GetRecommendations()
        {
            try
            {
                // Common throws when the report folder is missing or the JSON is malformed; both
                // cases are caught below.
                GALRIREX.Entities.GALRIREX data = Common.GetGALRIREXReportData();
                // A null report, a null list and an empty list all fall through to the empty list.
                if (data?.Recommendations != null && data.Recommendations.Count > 0)
                {
                    // The deserialized list itself is returned; a fresh report is read on each
                    // call, so nothing is shared across calls.
                    return data.Recommendations;
                }
            }
            catch (Exception ex)
            {
                logger.error(ex.Message);
            }
            // Empty rather than null, so Instances and Instance can iterate the result without a
            // null check.
            return new List<Recommendation>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="HP_ImageAssistantRecommendation"/> class.
        /// </summary>
        public HP_ImageAssistantRecommendation(Recommendation instanceData) : base(instanceData)
        {
               // Copies fields one to one; Source and Remediation are not exposed by this class,
               // and Severity stays the raw report text.
               RecommendationId = instanceData.RecommendationId;
               Name = instanceData.Name;
               Severity = instanceData.Severity;
               RecommendationValue = instanceData.RecommendationValue;
               SoftPaqID = instanceData.SoftPaqID;
               Url = instanceData.Url;
               SSMCompliant = instanceData.SSMCompliant;
               DPBCompliant = instanceData.DPBCompliant;
               ReleaseNotesUrl = instanceData.ReleaseNotesUrl;
               MetadataUrl = instanceData.MetadataUrl;
               Comments = instanceData.Comments;
        }
    }
}
