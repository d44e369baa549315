using System;
using System.IO;
using System.Reflection;
using Brimerel.Selteren.Licensing.Source;

namespace Brimerel.Selteren.Licensing
{
	/// <summary>
	/// The sets of the lines of every manifest resource whose name ends in ".lic". Only names and
	/// resources are read, so an assembly loaded for reflection only will do.
	/// </summary>
	public class LicenseAssembly : LicenseBunch
	{
		#region Construction

		public LicenseAssembly (Assembly assembly)
			: base (new AssemblySource (assembly))
		{
			foreach (String name in assembly.GetManifestResourceNames()) {
				if (name.EndsWith(".lic", StringComparison.Ordinal)) {
					using (StreamReader reader = new StreamReader (assembly.GetManifestResourceStream(name))) {
						m_licenses.AddRange(LicenseSet.ReadLines(reader.ReadToEnd(), Source));
					}
				}
			}
		}

		#endregion
	}
}
