using System;

namespace Brimerel.Selteren.Licensing.Source
{
	/// <summary>
	/// Where a bunch's lines come from. This base serves a text that never changes, so Reset does
	/// nothing and Check always answers Unchanged.
	/// </summary>
	public class LicenseSource
	{
		#region Public methods

		public virtual void Reset ()
		{
		}

		public virtual LicenseCheckResult Check (DateTime now)
		{
			return LicenseCheckResult.Unchanged;
		}

		#endregion
	}
}
