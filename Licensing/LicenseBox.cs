using System;
using Brimerel.Selteren.Licensing.Source;

namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// The sets of a text typed or dropped, one per line that isn't blank or a comment.
	/// </summary>
	public class LicenseBox : LicenseBunch
	{
		#region Construction

		public LicenseBox (String text)
			: base (new LicenseSource ())
		{
			m_licenses = LicenseSet.ReadLines(text, Source);
		}

		#endregion
	}
}
