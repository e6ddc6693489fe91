namespace RecoverySetup.Models
{
	/// <summary>
	/// Channel the installer is published on; SetupInfo sets it and the senders branch on it.
	/// </summary>
	public enum PublishPlatform
	{
		Official,
		QH360SEM
	}

	/// <summary>
	/// Main platform type named by PublishPlatformTypeAttribute.
	/// </summary>
	public enum PublishPlatformTypes
	{
	}

	/// <summary>
	/// Sub platform type named by PublishPlatformTypeAttribute.
	/// </summary>
	public enum PublishPlatformSubTypes
	{
	}
}
