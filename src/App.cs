using System.Windows;

namespace Brimerel.Selteren.Licensing.LicenseViewer
{
	public partial class App : Application
	{
	}
}
