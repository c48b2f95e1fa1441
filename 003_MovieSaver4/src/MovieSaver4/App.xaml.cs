using System;
using System.Windows;
using System.Windows.Media.Animation;

using Ralbevel.Exceptions;
using Ralbevel.Localization;

namespace MovieSaver4
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public App()
        {
            // gu receives this instance before InitializeComponent is called from Main.
            gu(this);
            // The texts come from the XML files in the translation folder beside the program.
            TranslationManager.Instance.TranslationProvider = new XMLTranslationProvider("MovieSaver4", typeof(App).Assembly);
        }

        /// <summary>
        /// Application's main entry point
        /// </summary>
        [STAThread]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Main()
        {
            // Installiere einen globalen Exceptionhandler (der z.B. aus Calls in Threads oder aus anderen Assemblies kommende Exceptions abfaengt)
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Exceptions thrown on the main thread during construction, resource loading or the
            // message loop end up here, and the application then ends.
            try
            {
                App app = new App();
                // Sets StartupUri before Run, so the main window opens when the loop starts.
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception ex)
            {
                // Exception im Main-Thread, Applikation wird beendet
                new EMExceptionReporter(ex);
            }
        }

        /// <summary>
        /// Runs for exceptions thrown on any thread of the AppDomain, including ones that never
        /// reach the try block in Main. ExceptionObject is not always an Exception, so the reporter
        /// may receive null here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            EMExceptionReporter myReporter = new EMExceptionReporter(e.ExceptionObject as Exception);
        }
    }
}
