using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MovieSaver4
{
	/// <summary>
	/// The splash screen window.
	/// </summary>
	/// 
	public partial class wndSplashScreen : Window
	{
		/// <summary>
		/// Initializes a new instance of the wndSplashScreen class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public wndSplashScreen()
		{
			// Runtime support is prepared first, before this window is registered or its layout
			// loaded.
			InitializeRuntime();
			// Runs before InitializeComponent, so LayoutRoot does not exist yet.
			AttachWindow(this);
			InitializeComponent();
		}

		/// <summary>
		/// Prepares the runtime support used by the program.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeRuntime()
		{
			RuntimeSupport.Current.Initialize();
		}
	}
}
