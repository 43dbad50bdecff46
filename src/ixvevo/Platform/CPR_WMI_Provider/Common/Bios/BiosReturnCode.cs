namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public enum BiosReturnCode : uint
	{
		// Remarks: Execution sucessful
		Success = 0x0,
		// Remarks: Invalid command
		InvalidCommand = 0x3,
		// Remarks: Invalid command type
		InvalidCommandType = 0x4,
		// Remarks: Invalid data size
		InvalidDataSize = 0x5,
		// Remarks: Invalid command parameter
		InvalidCommandParameter = 0x6,
		// Remarks: Authentication failed
		AuthenticationFailed = 0xB,
		// Remarks: Generic unspecified failure
		GenericFailure = 0x1C,
		// Remarks: P21 not provisioned
		P21NotProvisioned = 0x1000,
		// Remarks: P21 already provisioned
		P21AlreadyProvisioned = 0x1001,
		// Remarks: P21 key is in use
		P21InUse = 0x1002,
		// Remarks: HEP activated previously
		HepAlreadyPreviouslyActivated = 0x1003,
		// Remarks: HEP not activated
		HepNotActivated = 0x1004,
		// Remarks: Same Manifest already present in VM(EC)
		SameManifestAlreadyInEC = 0x1005,
		// Remarks:HEP transport is already set.
		HepTransportAlreadySet = 0x1006,
		// Remarks:Unable to set HEP transport.Check the current state of HEP.
		CheckCurrentHepState = 0x1007,
		//Remarks: HEP Intenal failure
		HEPInternalFailure = 0x1111,
		//Remarke: Managed Execersion
		Exception = 0xFFFF
	}
}
