using System.Reflection;

namespace Brimerel.Selteren.Licensing.Source
{
	/// <summary>
	/// The assembly whose .lic resources hold the lines.
	/// </summary>
	public class AssemblySource : LicenseSource
	{
		#region Private fields

		private Assembly					m_assembly;

		#endregion

		#region Construction

		public AssemblySource (Assembly assembly)
		{
			m_assembly = assembly;
		}

		#endregion

		#region Public properties

		public Assembly Assembly
		{
			get { return m_assembly; }
		}

		#endregion
	}
}
