/*
 * Checks how license text becomes sets through LicenseBox, LicenseAssembly and the static readers
 * of LicenseSet and LicenseTarget. Valid lines are read field by field, each unreadable line still
 * gives one Invalid set carrying the line, and authority lines are read only by CheckAuthority.
 */
using System;
using System.Collections.Generic;
using Brimerel.Selteren.Licensing.Source;
using Brimerel.Selteren.Licensing.Target;
using Xunit;

namespace Brimerel.Selteren.Licensing.Tests
{
	public class LicenseLineTests
	{
		[Fact]
		public void RegularLineGivesOneSet ()
		{
			// The instrument is read as hex, so abc is 0xABC; until uses the form with hours and
			// minutes; the fourth version part, 7, is the build.
			using (LicenseBox box = new LicenseBox ("license; names=Viewer, Editor; until=2099-01-31 12:00; maintainer=QA; family=Lab; version=2.1.0.7; instrument=abc; tolerance=90")) {
				LicenseSet		set = Assert.Single(box.Licenses);
				RegularTarget	target = Assert.IsType<RegularTarget>(set.Target);

				Assert.Equal(LicenseTargetType.Regular, set.TargetType);
				Assert.Equal(new[] { "Viewer", "Editor" }, set.Licenses);
				Assert.Equal(new DateTime (2099, 1, 31, 12, 0, 0), set.Timeout);
				Assert.Equal("QA", set.Maintainer);
				Assert.Equal("Lab", target.FamilyName);
				Assert.Equal(7, target.Build);
				Assert.Equal(0xABC, target.InstrumentIdentification);
				Assert.Equal(TimeSpan.FromMinutes(90), target.Tolerance);
				Assert.Equal(LicenseCheckResult.Unchanged, box.Source.Check(DateTime.Now));
			}
		}

		[Fact]
		public void CommentsGiveNoSet ()
		{
			// Splitting at '\n' leaves a '\r' that Trim removes, so the comment, the empty line
			// and the spaces give nothing.
			using (LicenseBox box = new LicenseBox ("# license; names=A; until=2099-01-01; maintainer=M\r\n\r\n  ")) {
				Assert.Empty(box.Licenses);
			}
		}

		/// <summary>
		/// In order: no until, names all blank, no maintainer, a date in neither format, a non-hex
		/// instrument, a signed tolerance that NumberStyles.None rejects, a field without '=' that
		/// makes ReadFields return null, an assembly line without its assembly field, and an
		/// unknown kind that passes the common fields but matches no branch.
		/// </summary>
		[Theory]
		[InlineData("license; names=A; maintainer=M")]
		[InlineData("license; names= , ; until=2099-01-01; maintainer=M")]
		[InlineData("license; names=A; until=2099-01-01")]
		[InlineData("license; names=A; until=31.01.2099; maintainer=M")]
		[InlineData("license; names=A; until=2099-01-01; maintainer=M; instrument=xyz")]
		[InlineData("license; names=A; until=2099-01-01; maintainer=M; tolerance=-5")]
		[InlineData("license; names=A; until 2099-01-01; maintainer=M")]
		[InlineData("assembly; maintainer=M")]
		[InlineData("grant; names=A; until=2099-01-01; maintainer=M")]
		public void UnreadableLineGivesInvalidSet (String line)
		{
			using (LicenseBox box = new LicenseBox (line)) {
				LicenseSet		set = Assert.Single(box.Licenses);

				Assert.Equal(LicenseTargetType.Invalid, set.TargetType);
				Assert.Empty(set.Licenses);
				Assert.Equal(line, set.LicenseString);
			}
		}

		[Fact]
		public void AuthorityLineIsReadOnlyByCheckAuthority ()
		{
			String			line = "authority; key=12; names=A,B; until=2020-05-01; maintainer=M; version=3.1";
			int				keyNumber;
			List<String>	licenseStrings;
			DateTime		timeout;
			String			maintainer, version, family;

			using (LicenseBox box = new LicenseBox (line)) {
				// Read sends the authority kind to its last branch, so the box holds one Invalid
				// set.
				Assert.Equal(LicenseTargetType.Invalid, Assert.Single(box.Licenses).TargetType);
			}
			Assert.True(LicenseSet.CheckAuthority(line, out keyNumber, out licenseStrings, out timeout, out maintainer, out version, out family));
			Assert.Equal(12, keyNumber);
			Assert.Equal(new[] { "A", "B" }, licenseStrings);
			Assert.Equal(new DateTime (2020, 5, 1), timeout);
			Assert.Equal(new[] { "M", "3.1", "" }, new[] { maintainer, version, family });

			// First no key field, then a kind other than authority; both clear every out to its
			// default.
			Assert.False(LicenseSet.CheckAuthority("authority; names=A; until=2020-05-01; maintainer=M", out keyNumber, out licenseStrings, out timeout, out maintainer, out version, out family));
			Assert.False(LicenseSet.CheckAuthority("license; names=A; until=2020-05-01; maintainer=M", out keyNumber, out licenseStrings, out timeout, out maintainer, out version, out family));
			Assert.Null(licenseStrings);
		}

		/// <summary>
		/// Five parts fail on their count before any is parsed; -1 fails because NumberStyles.None
		/// allows no sign; an empty string still splits into one empty part, which doesn't parse.
		/// </summary>
		[Theory]
		[InlineData("4", true, 4, null)]
		[InlineData("1.2.3.4", true, 1, 4)]
		[InlineData("1.2.3.4.5", false, null, null)]
		[InlineData("1.x", false, null, null)]
		[InlineData("-1", false, null, null)]
		[InlineData("", false, null, null)]
		public void ParseVersionReadsOneToFourNumbers (String version, Boolean valid, int? major, int? build)
		{
			int?	majorVersion, minorVersion, servicePack, buildNumber;

			Assert.Equal(valid, LicenseTarget.ParseVersion(version, out majorVersion, out minorVersion, out servicePack, out buildNumber));
			Assert.Equal(major, majorVersion);
			Assert.Equal(build, buildNumber);
		}

		[Fact]
		public void AssemblyResourcesGiveItsSets ()
		{
			System.Reflection.Assembly	assembly = typeof(LicenseLineTests).Assembly;

			using (LicenseAssembly bunch = new LicenseAssembly (assembly)) {
				// The test assembly's .lic resources must give two sets, the second an assembly
				// line naming this same assembly, with version 2.0 and neither names nor until.
				Assert.Equal(2, bunch.Licenses.Count);
				Assert.All(bunch.Licenses, n => Assert.Same(assembly, Assert.IsType<AssemblySource>(n.Source).Assembly));

				LicenseSet		caller = bunch.Licenses[1];
				AssemblyTarget	target = Assert.IsType<AssemblyTarget>(caller.Target);

				Assert.Empty(caller.Licenses);
				Assert.Equal(DateTime.MaxValue, caller.Timeout);
				Assert.Equal(assembly.GetName().FullName, target.TargetName.FullName);
				Assert.Equal("2.0", target.Version);
			}
		}
	}
}
