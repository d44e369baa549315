namespace Brimerel.Selteren.Licensing.Target
{
	/// <summary>
	/// Invalid stands for a line that can't be read, or one that grants no license.
	/// </summary>
	public enum LicenseTargetType
	{
		Invalid,
		Regular,
		Assembly
	}
}
