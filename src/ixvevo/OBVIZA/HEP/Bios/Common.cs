/*
 * Declares the numeric codes shared by the BIOS WMI layer: command and sub-command IDs, BIOS
 * return codes, HEP and P21 state values and reply sizes. It also declares the IBiosWmiInterface
 * contract that P21WmiBios calls through.
 */
using System;
using System.Management;
using System.Security.Cryptography.X509Certificates;

namespace ixvevo.OBVIZA.HEP.Bios
{
    #region WmiBios public enums

    /// <summary>
    /// Passed as the Command field; P21WmiBios sends every request with Hep and picks the operation
    /// through a P21CommandType in CommandType.
    /// </summary>
    public enum BiosCommands
    {
        Read = 0x1,            // Get
        Write = 0x2,           // Set
        Ss3 = 0x00020006,
        Hep = 0x00020010,
    }

    /// <summary>
    /// Values come straight from the BIOS rwReturnCode field; Exception is the value P21WmiBios
    /// substitutes when the WMI call itself fails.
    /// </summary>
    public enum BiosReturnCode : uint
    {
        // Return codes returned with the BIOS Response structure.
        Success = 0x0000,
        InvalidCommand = 0x0003,
        InvalidCommandType = 0x0004,
        InvalidDataSize = 0x0005,
        InvalidCommandParameter = 0x0006,
        AuthenticationFailed = 0x000b,
        GenericFailure = 0x001c,

        //P21 errors
        P21NotProvisioned = 0x1000,
        P21AlreadyProvisioned = 0x1001,
        P21InUse = 0x1002,
        //HEP provisioning errors
        HepAlreadyPreviouslyActivated = 0x1003,
        HepNotActivated = 0x1004,
        SameManifestAlreadyInEC = 0x1005,
        HepTransportAlreadySet = 0x1006,
        CheckCurrentHepState = 0x1007,

        HEPInternalFailure = 0x1111,

        //Our own error
        Exception = 0xffff
    }

    public enum HepCommandType : uint
    {
        /// <summary>
        /// Numbering has gaps at 2 and 5; values are sent as the CommandType field.
        /// </summary>
        GetState = 0x00,
        GetManifest = 0x01,
        HepProvision = 0x03,
        HepCommand = 0x04,
        SendHeartBeat = 0x06,
        SendManifestInfo = 0x07,
        SendManifestData = 0x08,
    }

    /// <summary>
    /// Matches the ushort HepCommandWmiKind field that leads the command payloads in
    /// SendManifestCommand.cs.
    /// </summary>
    public enum HepCommandWmiKind : ushort
    {
        DeactivateHep = 0,
        SuspendHepUntilNextReboot = 1,
        SuspendUntilResumeCommand = 2,
        ResumeHep = 3,
        SendManifest = 4,
        SendManifestContinued = 5,
        RebootNow = 6
    }

    public enum P21CommandType : uint
    {
        GetP21State = 0x10,
        ProvisionP21PublicKeys = 0x11,
        UpdateDeprovisionP21SignPublicKey = 0x12
    }

    /// <summary>
    /// Read from one byte of the BIOS blob, so NotSupported only comes from the BiosHepState
    /// default.
    /// </summary>
    public enum HepActivationState : uint
    {
        Deactivated = 0x0000,
        Activated = 0x0001,
        PermanentlyDisabled = 0x0002,
        Suspended = 0x0003,
        ActivatedButNoManifest = 0x0004,
        P21NotProvisioned = 0x0005,
        ActivationInProgress = 0x0006,
        NotSupported = 0xFFFF
    }

    public enum HepStateStatus : uint
    {
        Disabled = 0,
        Suspended = 1,
        Activated = 2
    }

    public enum ManagementState : uint
    {
        RemotelyManagedWithoutLocalKeys = 0,
        RemotelyManagedPublicModulusDontMatch = 0x1,
        LocallyManaged = 0x2
    }

    /// <summary>
    /// Each value is both the expected reply length in bytes and the suffix of the WMI method name;
    /// SIZE_0 means no data comes back.
    /// </summary>
    public enum SizeOut : uint
    {
        SIZE_0 = 0u,
        SIZE_4 = 4u,
        SIZE_128 = 128u,
        SIZE_1024 = 1024u,
        SIZE_4096 = 4096u,
    }

    public enum P21ProvisionState : uint
    {
        NotProvisioned = 0,
        Provisioned = 1,
        ProvisioningInProgress = 2,

        NotSupported = 0xFFFF
    }
    #endregion //WmiBios public enums

    #region Public Interfaces
    /// <summary>
    /// Lets P21WmiBios take another implementation through its constructor instead of the
    /// WMI-backed BiosWmiInterface.
    /// </summary>
    public interface IBiosWmiInterface
    {
        bool SupportedSystem { get; }

        int ExecuteWmiMethod(
            BiosCommands cmd,
            uint cmdType,
            uint sizeIn,
            SizeOut sizeOut,
            out BiosReturnCode returnCode,
            byte[] dataIn,
            out byte[] dataOut);
    }
    #endregion //Public Interfaces
}
