/*
 * Names the two BIOS settings back ends that BiosWmiAdapter can forward to. HP_BIOSConfig names the
 * same two back ends legacy and wmibap, so those names are aliases of the same values.
 */
namespace com.hp.dfm.bioswmi
    {
    public enum AdapteeType
        {
        /// <summary>
        /// Reads through the instrumented BIOS WMI namespace and writes through the BCU (BiosPublicWmi).
        /// </summary>
        BIOS_PUBLIC_WMI_UTILITY,
        /// <summary>
        /// Reads and writes through the HP BIOS configuration WMI classes (BiosConfigurationWmi).
        /// </summary>
        BIOS_CONFIGURATION_WMI,
        legacy = BIOS_PUBLIC_WMI_UTILITY,
        wmibap = BIOS_CONFIGURATION_WMI,
        }
    }
