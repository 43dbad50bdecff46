namespace com.hp.siam.contracts
{
    /// <summary>
    /// Marks a provider exposed as one keyless instance.
    /// </summary>
    public interface IzGenericSingletonServiceContract
    {
    }

    /// <summary>
    /// Marks a provider exposed as keyed instances.
    /// </summary>
    public interface IzGenericInstanceServiceContract
    {
    }
}
