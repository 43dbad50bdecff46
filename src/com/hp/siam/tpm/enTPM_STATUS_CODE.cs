using com.hp.siam.tpm;
using System.Management.Instrumentation;
using System.Security.Cryptography.X509Certificates;

namespace com.hp.siam.tpm
{
    //
    // Summary:
    //     Defines the status codes of a TPM firmware update.
    public enum enTPM_STATUS_CODE : long
    {
        /// <summary>
        /// Success
        /// </summary>
        TPM_STATUS_SUCCESS = 0L,

        /// <summary>
        /// Missing parameters
        /// </summary>
        TPM_STATUS_MISSING_PARAMETERS = 1L,

        /// <summary>
        /// SW should not allow to install, because there's a newer firmware
        /// </summary>
        TPM_STATUS_CURRENT_VERSION_NOT_SUPPORTED = 2L,

        /// <summary>
        /// OS not supported
        /// </summary>
        TPM_STATUS_OS_NOT_SUPPORTED = 3L,

        /// <summary>
        /// Update versions not supported
        /// </summary>
        TPM_STATUS_UPDATE_VERSIONS_NOT_SUPPORTED = 4L,

        /// <summary>
        /// Unknown
        /// </summary>
        TPM_STATUS_UNKNOWN_ERROR = 2147483647L,

        /// <summary>
        /// External SW should provide valid values
        /// </summary>
        TPM_STATUS_INVALID_CMDLINE_OPTION = 128L,

        /// <summary>
        /// External SW should not install on a platform without a BIOS (No such case defined, so far)
        /// </summary>
        TPM_STATUS_NO_BIOS_SUPPORT = 256L,

        /// <summary>
        /// External SW should create a TPM.bin file in order to do the flash process
        /// </summary>
        TPM_STATUS_NO_TPM_BIN_FILE = 257L,

        /// <summary>
        /// Failed to create a partition to flash
        /// </summary>
        TPM_STATUS_CREATE_PARTITION_FAILED = 258L,

        /// <summary>
        /// Flash did not succeed
        /// </summary>
        TPM_STATUS_FLASH_FAILED = 259L,

        /// <summary>
        /// There's no EFI partition (Not found or didn't succeed to create one)
        /// </summary>
        TPM_STATUS_NO_EFI_PARTITION = 260L,

        /// <summary>
        /// Got EFI partition, but didn't succeed to detect SPI region attributes
        /// </summary>
        TPM_STATUS_BAD_EFI_PARTITION = 261L,

        /// <summary>
        /// max number of windows partitions reached
        /// </summary>
        TPM_STATUS_MAX_PARTITIONS_REACHED = 262L,

        /// <summary>
        /// not enough space available in order to finish the task (create new partition)
        /// </summary>
        TPM_STATUS_NOT_ENOUGH_SPACE = 263L,

        /// <summary>
        /// OS is not supported
        /// </summary>
        TPM_STATUS_NO_OS_SUPPORT = 264L,

        /// <summary>
        /// Signal to launch process with elevated rights
        /// </summary>
        TPM_STATUS_ADMIN_IS_REQUIRED = 265L,

        /// <summary>
        /// Chipset is not supported
        /// </summary>
        TPM_STATUS_CHIPSET_NOT_SUPPORTED = 273L,

        /// <summary>
        /// Maximum update attempts reached
        /// </summary>
        TPM_STATUS_MAX_UPDATES_REACHED = 274L,

        /// <summary>
        /// invalid image platform version
        /// </summary>
        TPM_STATUS_INVALID_IMAGE_INFO = 275L,

        /// <summary>
        /// Disk encryption enabled.
        /// </summary>
        TPM_STATUS_BITLOCKER_ENABLED = 290L,

        /// <summary>
        /// Bitlocker status unknown.
        /// </summary>
        TPM_STATUS_BITLOCKER_UNKNOWN = 291L,

        /// <summary>
        /// WinMagic HPDE enabled.
        /// </summary>
        TPM_STATUS_WINMAGIC_HPDE_ENABLED = 292L,

        /// <summary>
        /// WinMagic SecureDoc enabled
        /// </summary>
        TPM_STATUS_WINMAGIC_SECUREDOC_ENABLED = 293L,

        /// <summary>
        /// No system info
        /// </summary>
        TPM_STATUS_NO_SYSTEM_INFO = 296L,

        /// <summary>
        /// vPRO TXT feature enabled.
        /// </summary>
        TPM_STATUS_TXT_ENABLED = 305L,

        /// <summary>
        /// Intel® virtualization technology enabled.
        /// </summary>
        TPM_STATUS_VT_ENABLED = 306L,

        /// <summary>
        /// Intel® SGX feature enabled.
        /// </summary>
        TPM_STATUS_SGX_ENABLED = 307L,

        //
        // Summary:
        //     User cancelled
        TPM_STATUS_USER_CANCELLED = 1602L,

        //
        // Summary:
        //     A success result. A full reboot is required to finish the operation.
        TPM_STATUS_SUCCESS_REBOOT = 3010L,

        //
        // Summary:
        //     A success result. Rolled back the current update during recovery.
        TPM_STATUS_SUCCESS_ROLLBACK = 3011L,

        //
        // Summary:
        //     A success result. Rolled back the current update during recovery but some
        //     files are not rolled back.
        TPM_STATUS_FAILED_ROLLBACK = 3012L,

        //Can´t find firmware image pss file
        TPM_STATUS_CANNOT_FIND_FIRMWARE_IMAGE = 3760808089L,

        //missing TPM_CONFIG.bin when trying to create a target DT-ID firmware bin file
        TPM_STATUS_MISSING_TPM_CONFIG = -104L, //FFFF98L,

        //missing/not correctly signed TPM_CONFIG.bin.sig file when trying to create a target DT-ID firmware bin file
        TPM_STATUS_UNSIGNED_TPM_CONFIG = -105L, //FFFF97L,

        //missing/not correctly signed TPM_FIRMWARE.bin.sig file when trying to create a target DT-ID firmware bin file
        TPM_STATUS_UNSIGNED_TPM_FIRMWARE = -106L, //FFFF96L

        // Recovery or Downgrade not supported on version correct
        TPM_STATUS_INVALID_TARGET_VERSION = -107L, //FFFF95L
    }
}
