using com.hp.dfm.bioswmi;

namespace com.hp.siam
{
    public static partial class State
    {
        /// <summary>
        /// The process's BiosPublicWmi. Its EncodedBap is the admin password (base64) that every
        /// BiosPublicWmi of the process shares.
        /// </summary>
        public static BiosPublicWmi wmi = new BiosPublicWmi();
    }
}
