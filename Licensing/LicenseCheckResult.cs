namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// What a source's Check finds. Initial means the source was never read; GoneUnhandled means
	/// it was removed but its licenses are still within their tolerance time.
	/// </summary>
	public enum LicenseCheckResult
	{
		Initial,
		Unchanged,
		Changed,
		GoneUnhandled,
		Gone
	}
}
