using System;
using System.Collections.Generic;
using Brimerel.Selteren.Licensing.Source;

namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// The license sets read from one source. NeedsRecheck is raised when the source may have
	/// changed; the subscriber then calls Source.Reset and Source.Check and reads Licenses again.
	/// </summary>
	public abstract class LicenseBunch : IDisposable
	{
		#region Private fields

		private LicenseSource				m_source;

		#endregion

		#region Protected fields

		/// <summary>
		/// Filled by the derived class once read; LicenseFile serves its source's sets instead.
		/// </summary>
		protected List<LicenseSet>			m_licenses = new List<LicenseSet>();

		#endregion

		#region Construction

		protected LicenseBunch (LicenseSource source)
		{
			m_source = source;
		}

		#endregion

		#region Public events

		public event EventHandler NeedsRecheck;

		#endregion

		#region Public properties

		public LicenseSource Source
		{
			get { return m_source; }
		}

		public virtual IList<LicenseSet> Licenses
		{
			get { return m_licenses; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// May be called more than once.
		/// </summary>
		public virtual void Dispose ()
		{
		}

		#endregion

		#region Protected methods

		protected void OnNeedsRecheck ()
		{
			EventHandler	handler = NeedsRecheck;

			if (handler != null) {
				handler (this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
