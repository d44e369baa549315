using System;

namespace Brimerel.Selteren.Licensing.Target
{
	/// <summary>
	/// A license for an instrument. A null identification means any instrument. The tolerance is
	/// how long the licenses hold once their medium is removed.
	/// </summary>
	public class RegularTarget : LicenseTarget
	{
		#region Private fields

		private long?						m_instrumentIdentification;
		private TimeSpan					m_tolerance;

		#endregion

		#region Construction

		public RegularTarget (String familyName, String version, long? instrumentIdentification, TimeSpan tolerance)
			: base (familyName, version)
		{
			m_instrumentIdentification = instrumentIdentification;
			m_tolerance = tolerance;
		}

		#endregion

		#region Public properties

		public long? InstrumentIdentification
		{
			get { return m_instrumentIdentification; }
		}

		public TimeSpan Tolerance
		{
			get { return m_tolerance; }
		}

		#endregion
	}
}
