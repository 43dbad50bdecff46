namespace com.hp.siam.core
{
    /// <summary>
    /// Base of the providers: each one names its ID, Description and Publisher.
    /// </summary>
    public abstract class SW_ManagedServiceBase
    {
        public virtual string ID { get; set; }

        public abstract string Description { get; }

        public abstract string Publisher { get; }
    }
}
