using System;
using System.Globalization;

namespace Brimerel.Selteren.Licensing.Target
{
	/// <summary>
	/// What a license is bound to: the product family and version that may use it. Both are ""
	/// when the line leaves them out.
	/// </summary>
	public abstract class LicenseTarget
	{
		#region Private fields

		private String						m_familyName;
		private String						m_version;
		private int?						m_build;

		#endregion

		#region Construction

		protected LicenseTarget (String familyName, String version)
		{
			int?	majorVersion;
			int?	minorVersion;
			int?	servicePack;

			m_familyName = familyName;
			m_version = version;
			ParseVersion (version, out majorVersion, out minorVersion, out servicePack, out m_build);
		}

		#endregion

		#region Public properties

		public String FamilyName
		{
			get { return m_familyName; }
		}

		public String Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// The fourth part of the version, or null when the version has none or doesn't parse.
		/// </summary>
		public int? Build
		{
			get { return m_build; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// A version is 1 to 4 dot-separated non-negative integers: major.minor.servicePack.build.
		/// The parts it leaves out are null. Anything else returns false with every part null.
		/// </summary>
		public static Boolean ParseVersion (String version, out int? majorVersion, out int? minorVersion, out int? servicePack, out int? build)
		{
			String []	texts = version.Split('.');
			int? []		parts = new int?[4];
			Boolean		valid = texts.Length <= parts.Length;

			for (int i = 0; valid && (i < texts.Length); i++) {
				int		part;

				valid = Int32.TryParse(texts[i], NumberStyles.None, CultureInfo.InvariantCulture, out part);
				parts[i] = part;
			}
			if (!valid) {
				parts = new int?[4];
			}

			majorVersion = parts[0];
			minorVersion = parts[1];
			servicePack = parts[2];
			build = parts[3];
			return valid;
		}

		#endregion
	}
}
