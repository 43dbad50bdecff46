using com.hp.siam.core;

namespace com.hp.siam
{
    /// <summary>
    /// Base of the keyed report providers, each instance built from one item of report data.
    /// </summary>
    public abstract class SiamInstanceService<T> : SW_ManagedServiceBase
    {
        protected static SiamLogger logger = State.logger;

        protected SiamInstanceService(T instanceData)
        {
        }
    }
}
