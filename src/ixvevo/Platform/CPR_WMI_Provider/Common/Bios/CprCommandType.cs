namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public enum CprCommandType : uint
	{ 
		/// <summary>
		/// Stores the environment
		/// </summary>
		CprProvisionRecoveryEnvironment = 32,
		/// <summary>
		/// Stores the catalog/manifest
		/// </summary>
		CprProvisionOsImage = 33,
		CprProvisionOsFailoverImage = 41,
        GetState = 34,
		/// <summary>
		/// Deletes the environment and catalog/manifest
		/// </summary>
		CprDeprovisionCommand = 35,
		CprConfigureCommand = 36,
		CprScheduleCommand = 38
	}
}
