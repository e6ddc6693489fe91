namespace RecoverySetup.Models
{
	/// <summary>
	/// Conversion reported by PostClient.SendEventToBaidu; sent as "newType".
	/// </summary>
	public enum BDConvertType
	{
		Install,
		ValidUser
	}
}
