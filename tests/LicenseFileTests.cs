/*
 * Drives LicenseFile against real files in a fresh temporary folder, checking what the constructor
 * reads, what FileSource.Check answers after an edit or a deletion, and that an edit raises
 * NeedsRecheck. Each test writes the file before constructing, because the constructor's Reset
 * takes that text as the first read that later reads are compared with.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brimerel.Selteren.Licensing.Target;
using Xunit;

namespace Brimerel.Selteren.Licensing.Tests
{
	public class LicenseFileTests : IDisposable
	{
		private const String				Regular = "license; names=A; until=2099-01-01; maintainer=M";

		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own folder, and Dispose
		/// removes it with everything in it.
		/// </summary>
		private String						m_folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		private String FileName
		{
			get { return Path.Combine(m_folder, "test.lic"); }
		}

		public void Dispose ()
		{
			Directory.Delete(m_folder, true);
		}

		[Fact]
		public void MixedFileIsRead ()
		{
			File.WriteAllText(FileName, "# header\n" + Regular + "\nassembly; assembly=Some.Library; maintainer=M\nnot a license\n");

			using (LicenseFile file = new LicenseFile (FileName)) {
				Assert.Equal(LicenseCheckResult.Unchanged, file.Source.Check(DateTime.Now));
				Assert.Equal(new[] { LicenseTargetType.Regular, LicenseTargetType.Assembly, LicenseTargetType.Invalid }, file.Licenses.Select(n => n.TargetType));
			}
		}

		[Theory]
		[InlineData("missing.lic")]
		[InlineData("")]
		public void UnreadableNameGivesInitial (String name)
		{
			// An empty name makes both File.ReadAllText and Path.GetFullPath throw inside
			// LicenseFile; both are caught, so no watcher exists and no text was ever read.
			using (LicenseFile file = new LicenseFile (name.Length > 0 ? Path.Combine(m_folder, name) : name)) {
				Assert.Equal(LicenseCheckResult.Initial, file.Source.Check(DateTime.Now));
				Assert.Empty(file.Licenses);
			}
		}

		[Fact]
		public void EditRaisesNeedsRecheckAndShowsChange ()
		{
			File.WriteAllText(FileName, Regular);

			using (LicenseFile file = new LicenseFile (FileName))
			using (ManualResetEventSlim raised = new ManualResetEventSlim ()) {
				file.NeedsRecheck += (sender, e) => raised.Set();
				File.WriteAllText(FileName, Regular + "\n" + Regular.Replace("names=A", "names=B"));

				// The event comes from the watcher, not from this thread, hence the bounded wait
				// before Reset rereads the file.
				Assert.True(raised.Wait(TimeSpan.FromSeconds(10)));
				file.Source.Reset();
				Assert.Equal(LicenseCheckResult.Changed, file.Source.Check(DateTime.Now));
				Assert.Equal(new[] { "A", "B" }, file.Licenses.Select(n => n.Licenses[0]));
			}
		}

		[Fact]
		public void DeletedFileIsGoneAfterItsTolerance ()
		{
			File.WriteAllText(FileName, Regular);

			using (LicenseFile file = new LicenseFile (FileName)) {
				File.Delete(FileName);
				file.Source.Reset();

				Assert.Equal(LicenseCheckResult.GoneUnhandled, file.Source.Check(DateTime.Now));
				// The default tolerance is 5 minutes, so a check 5 minutes after the Reset that
				// found the file gone is no longer under it.
				Assert.Equal(LicenseCheckResult.Gone, file.Source.Check(DateTime.Now.AddMinutes(5)));
				Assert.Single(file.Licenses);
			}

			File.WriteAllText(FileName, Regular + "; tolerance=0");

			using (LicenseFile file = new LicenseFile (FileName)) {
				File.Delete(FileName);
				file.Source.Reset();

				Assert.Equal(LicenseCheckResult.Gone, file.Source.Check(DateTime.Now));
			}
		}
	}
}
