namespace RecoverySetup.Models
{
	/// <summary>
	/// Installer state reported with the cancel click.
	/// </summary>
	public enum StateEnum
	{
	}
}
