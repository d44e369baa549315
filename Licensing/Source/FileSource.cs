using System;
using System.Collections.Generic;
using System.IO;
using Brimerel.Selteren.Licensing.Target;

namespace Brimerel.Selteren.Licensing.Source
{
	/// <summary>
	/// A license file. Reset reads it again; Check compares the last read with the first one.
	/// </summary>
	public class FileSource : LicenseSource
	{
		#region Private fields

		private String						m_fileName;
		private String						m_firstText;
		private String						m_lastText;

		/// <summary>
		/// When the file was first found missing, kept until it is read again.
		/// </summary>
		private DateTime?					m_goneSince;

		private List<LicenseSet>			m_licenses = new List<LicenseSet>();

		#endregion

		#region Construction

		public FileSource (String fileName)
		{
			m_fileName = fileName;
		}

		#endregion

		#region Internal properties

		/// <summary>
		/// The sets of the last read. They stay while the file is missing.
		/// </summary>
		internal List<LicenseSet> Licenses
		{
			get { return m_licenses; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Any name that can't be read, a bad one included, counts as missing and never throws.
		/// </summary>
		public override void Reset ()
		{
			String		text;

			try {
				text = File.ReadAllText(m_fileName);
			} catch (Exception) {
				if (!m_goneSince.HasValue) {
					m_goneSince = DateTime.Now;
				}
				return;
			}

			if (m_firstText == null) {
				m_firstText = text;
			}
			m_lastText = text;
			m_goneSince = null;
			m_licenses = LicenseSet.ReadLines(text, this);
		}

		/// <summary>
		/// A missing file is GoneUnhandled while the time since it was first found missing is
		/// less than the largest tolerance of its regular sets, so a tolerance of 0 is Gone at once.
		/// </summary>
		public override LicenseCheckResult Check (DateTime now)
		{
			if (m_firstText == null) {
				return LicenseCheckResult.Initial;
			}
			if (m_goneSince.HasValue) {
				TimeSpan	tolerance = TimeSpan.Zero;

				foreach (LicenseSet n in m_licenses) {
					RegularTarget	target = n.Target as RegularTarget;

					if ((target != null) && (target.Tolerance > tolerance)) {
						tolerance = target.Tolerance;
					}
				}
				return (now - m_goneSince.Value < tolerance) ? LicenseCheckResult.GoneUnhandled : LicenseCheckResult.Gone;
			}
			return (m_lastText == m_firstText) ? LicenseCheckResult.Unchanged : LicenseCheckResult.Changed;
		}

		#endregion
	}
}
