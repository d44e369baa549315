using System;
using System.Reflection;

namespace Brimerel.Selteren.Licensing.Target
{
	/// <summary>
	/// A license for an assembly, or, in a set without licenses, the assembly that the family and
	/// version of the executing software may call.
	/// </summary>
	public class AssemblyTarget : LicenseTarget
	{
		#region Private fields

		private AssemblyName				m_targetName;

		#endregion

		#region Construction

		public AssemblyTarget (String familyName, String version, AssemblyName targetName)
			: base (familyName, version)
		{
			m_targetName = targetName;
		}

		#endregion

		#region Public properties

		public AssemblyName TargetName
		{
			get { return m_targetName; }
		}

		#endregion
	}
}
