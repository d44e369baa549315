using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brimerel.Selteren.Licensing.Source;

namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// The sets of a license file's lines. The file is read once here and watched until Dispose:
	/// a change, creation, deletion or rename raises NeedsRecheck. The event is posted to the
	/// SynchronizationContext current at construction, or raised directly where there was none.
	/// </summary>
	public class LicenseFile : LicenseBunch
	{
		#region Private fields

		private FileSystemWatcher			m_watcher;
		private SynchronizationContext		m_context = SynchronizationContext.Current;

		#endregion

		#region Construction

		/// <summary>
		/// A bad name never throws: it gives no sets, and Source.Check answers Initial.
		/// </summary>
		public LicenseFile (String fileName)
			: base (new FileSource (fileName))
		{
			Source.Reset();

			try {
				String		path = Path.GetFullPath(fileName);

				m_watcher = new FileSystemWatcher (Path.GetDirectoryName(path), Path.GetFileName(path));
				m_watcher.Changed += FileChanged;
				m_watcher.Created += FileChanged;
				m_watcher.Deleted += FileChanged;
				m_watcher.Renamed += FileChanged;
				m_watcher.EnableRaisingEvents = true;
			} catch (Exception) {
				// No folder to watch: the file is shown as read.
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// The sets of the file's last read, which Source.Reset renews.
		/// </summary>
		public override IList<LicenseSet> Licenses
		{
			get { return ((FileSource) Source).Licenses; }
		}

		#endregion

		#region Public methods

		public override void Dispose ()
		{
			if (m_watcher != null) {
				m_watcher.Dispose();
				m_watcher = null;
			}
		}

		#endregion

		#region Private methods

		private void FileChanged (Object sender, FileSystemEventArgs e)
		{
			if (m_context != null) {
				m_context.Post(delegate { OnNeedsRecheck(); }, null);
			} else {
				OnNeedsRecheck();
			}
		}

		#endregion
	}
}
