namespace com.hp.siam.core
{
    /// <summary>
    /// Base of the providers: each one names its ID, Description and Publisher.
    /// </summary>
    public abstract class SW_ManagedServiceBase
    {
        private string id;

        public virtual string ID
        {
            get { return id; }
            set { id = value; }
        }

        public abstract string Description { get; }

        public abstract string Publisher { get; }
    }
}
