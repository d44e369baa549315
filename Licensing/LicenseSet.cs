using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Brimerel.Selteren.Licensing.Source;
using Brimerel.Selteren.Licensing.Target;

namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// One license line: a kind (license, assembly or authority), then name=value fields, all
	/// split at ';'. A line that can't be read gives a set with TargetType Invalid, no licenses
	/// and the line as LicenseString; so does an authority line, which grants no license.
	/// </summary>
	public class LicenseSet
	{
		#region Private fields

		private static readonly String []	s_timeoutFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm" };

		private List<String>				m_licenses = new List<String>();
		private DateTime					m_timeout = DateTime.MaxValue;
		private LicenseTarget				m_target;
		private LicenseTargetType			m_targetType = LicenseTargetType.Invalid;
		private LicenseSource				m_source;
		private String						m_maintainer;
		private String						m_licenseString;

		#endregion

		#region Construction

		private LicenseSet (String licenseString, LicenseSource source)
		{
			m_licenseString = licenseString;
			m_source = source;
		}

		#endregion

		#region Public properties

		public IList<String> Licenses
		{
			get { return m_licenses; }
		}

		/// <summary>
		/// DateTime.MaxValue for an assembly line without "until".
		/// </summary>
		public DateTime Timeout
		{
			get { return m_timeout; }
		}

		public LicenseTarget Target
		{
			get { return m_target; }
		}

		public LicenseTargetType TargetType
		{
			get { return m_targetType; }
		}

		public LicenseSource Source
		{
			get { return m_source; }
		}

		public String Maintainer
		{
			get { return m_maintainer; }
		}

		public String LicenseString
		{
			get { return m_licenseString; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Reads an authority line. Anything else returns false with every out at its default.
		/// </summary>
		public static Boolean CheckAuthority (String line, out int keyNumber, out List<String> licenseStrings, out DateTime timeout, out String maintainer, out String version, out String family)
		{
			String							kind;
			String							key;
			Dictionary<String, String>		fields = ReadFields(line, out kind);

			if ((fields != null) && (kind == "authority") && fields.TryGetValue("key", out key) && Int32.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out keyNumber)
				&& ReadCommon(fields, true, out licenseStrings, out timeout, out maintainer, out version, out family)) {
				return true;
			}

			keyNumber = 0;
			licenseStrings = null;
			timeout = default(DateTime);
			maintainer = null;
			version = null;
			family = null;
			return false;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// One set per line; a blank line or one starting with '#' is a comment and gives none.
		/// </summary>
		internal static List<LicenseSet> ReadLines (String text, LicenseSource source)
		{
			List<LicenseSet>	sets = new List<LicenseSet>();

			foreach (String n in text.Split('\n')) {
				String			line = n.Trim();

				if ((line.Length > 0) && (line[0] != '#')) {
					sets.Add(Read(line, source));
				}
			}
			return sets;
		}

		#endregion

		#region Private methods

		private static LicenseSet Read (String line, LicenseSource source)
		{
			LicenseSet						set = new LicenseSet (line, source);
			String							kind;
			String							value;
			Dictionary<String, String>		fields = ReadFields(line, out kind);
			List<String>					names;
			DateTime						timeout;
			String							maintainer, version, family;

			if ((fields == null) || !ReadCommon(fields, kind != "assembly", out names, out timeout, out maintainer, out version, out family)) {
				return set;
			}

			if (kind == "license") {
				long?		instrument = null;
				long		identification;
				int			tolerance = 5;

				if (fields.TryGetValue("instrument", out value)) {
					if (!Int64.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out identification)) {
						return set;
					}
					instrument = identification;
				}
				if (fields.TryGetValue("tolerance", out value) && !Int32.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out tolerance)) {
					return set;
				}
				set.m_target = new RegularTarget (family, version, instrument, TimeSpan.FromMinutes(tolerance));
				set.m_targetType = LicenseTargetType.Regular;
			} else if ((kind == "assembly") && fields.TryGetValue("assembly", out value)) {
				try {
					set.m_target = new AssemblyTarget (family, version, new AssemblyName (value));
				} catch (Exception) {
					return set;
				}
				set.m_targetType = LicenseTargetType.Assembly;
			} else {
				return set;
			}

			set.m_licenses = names;
			set.m_timeout = timeout;
			set.m_maintainer = maintainer;
			return set;
		}

		/// <summary>
		/// Splits the fields after the kind at their first '='; null when one has none.
		/// </summary>
		private static Dictionary<String, String> ReadFields (String line, out String kind)
		{
			String []						parts = line.Split(';');
			Dictionary<String, String>		fields = new Dictionary<String, String>();

			kind = parts[0].Trim();
			for (int i = 1; i < parts.Length; i++) {
				String		field = parts[i].Trim();
				int			separator = field.IndexOf('=');

				if (field.Length == 0) {
					continue;
				}
				if (separator < 0) {
					return null;
				}
				fields[field.Substring(0, separator).Trim()] = field.Substring(separator + 1).Trim();
			}
			return fields;
		}

		/// <summary>
		/// Reads the fields every kind has. Names and until are required where licenses are
		/// granted; the maintainer always is.
		/// </summary>
		private static Boolean ReadCommon (Dictionary<String, String> fields, Boolean grants, out List<String> names, out DateTime timeout, out String maintainer, out String version, out String family)
		{
			String		value;

			names = new List<String>();
			timeout = DateTime.MaxValue;
			fields.TryGetValue("maintainer", out maintainer);
			if (!fields.TryGetValue("version", out version)) {
				version = "";
			}
			if (!fields.TryGetValue("family", out family)) {
				family = "";
			}

			if (fields.TryGetValue("names", out value)) {
				foreach (String n in value.Split(',')) {
					if (n.Trim().Length > 0) {
						names.Add(n.Trim());
					}
				}
			}
			if (fields.TryGetValue("until", out value)) {
				if (!DateTime.TryParseExact(value, s_timeoutFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeout)) {
					return false;
				}
			} else if (grants) {
				return false;
			}
			return !String.IsNullOrEmpty(maintainer) && (!grants || (names.Count > 0));
		}

		#endregion
	}
}
