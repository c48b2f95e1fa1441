using System.Windows;

namespace MovieSaver4
{
	// Hooks of the tool that hid the program's strings and resources. The calls stay where the
	// tool put them; these members decode nothing.

	public partial class App
	{
		private static void gu(App app)
		{
		}
	}

	public partial class wndSplashScreen
	{
		private static void AttachWindow(Window window)
		{
		}
	}

	internal sealed class RuntimeSupport
	{
		internal static readonly RuntimeSupport Current = new RuntimeSupport();

		internal void Initialize()
		{
		}
	}
}
