using System;

namespace com.hp.siam.attributes
{
    /// <summary>
    /// Describes a provider class: its correlation id, version, id, description, publisher and
    /// whether it supports rollback.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SiamProviderAttribute : Attribute
    {
        public string CorrelationID { get; set; }
        public string Version { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
        public string Publisher { get; set; }
        public bool SupportsRollback { get; set; }
    }
}
