/*
 * Hosts the application's main window, which shows either a video list pane or a settings pane
 * inside one horizontal scroller and slides between them. The constructor creates the registry
 * key, builds the registration and update helper, shows a splash screen and reads the command
 * line. The Loaded handler then checks registration and starts background checks. SlideTo and the
 * timer tick share the slide fields: SlideTo sets the start offset and step size, and each tick
 * moves the scroller by one step.
 */
namespace MovieSaver4
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Threading;
    using System.Reflection;
    using System.Windows.Threading;
    using System.Windows.Markup;
    using System.Security.Permissions;
    using Ralbevel.ApplicationAssembly;
    using Ralbevel.ApplicationUtils;

    public partial class MainWindow : Window
    {
        public static readonly System.Windows.DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), typeof(MainWindow), new UIPropertyMetadata(""));

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            // Clearing to an empty string first makes bindings see a change even when the same
            // text is assigned twice in a row, because a dependency property reports only changes
            // to a different value.
            set { SetValue(StatusTextProperty, ""); SetValue(StatusTextProperty, value); }
        }

        /// <summary>
        /// Built in the constructor with the demo and trial day limits. Loaded, Closing and the
        /// Register, Update and About buttons all depend on it.
        /// </summary>
        public SyreFenAssembly appAssembly;

        public ucSettings ctrlSettings;
        public ucVideoList ctrlVideoList;

        /// <summary>
        /// Fires every 0.04 s, which is 25 ticks per second, so a full slide of eleven ticks takes
        /// about 0.44 s.
        /// </summary>
        DispatcherTimer timSlide;

        double iSlide_BeginScrollOffset = 0;
        double iSlide_FinishScrollOffset = 0;

        /// <summary>
        /// Scroll position the next tick starts from. SlideTo seeds it from the scroller's real
        /// offset.
        /// </summary>
        double iSlide_CurrentScrollOffset = 0;

        /// <summary>
        /// Signed step per tick: negative when sliding back to the video list, positive when
        /// sliding to settings.
        /// </summary>
        double incremental = 0;

        int iSlide_StepCount = 0;

        /// <summary>
        /// These day limits are ints passed by value, so they are read only once, when appAssembly
        /// is constructed; changing them later does not reach it.
        /// </summary>
        public int g_iMaxDemoDays = 2;
        public int g_iMaxTrialDays = 5;
        public int iUpdateDays = -1;

        public MainWindow()
        {
            InitializeComponent();

            // Bindings in the XAML, such as the one to StatusText, resolve against the window
            // itself.
            this.DataContext = this;

            System.Reflection.AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                typeof(AssemblyTitleAttribute));
            string appName = titleAttribute.Title;

            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                typeof(AssemblyCompanyAttribute));

            string company = companyAttribute.Company;

            try
            {
                // For example, company "C" and title "T" give Software\C\T under the current user.
                // Any failure to create the key is ignored.
                string registryName = string.Format(@"Software\{0}\{1}", company, appName);
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryName).Close();
            }

            catch
            {
            }

            appAssembly = new SyreFenAssembly(this, g_iMaxDemoDays, g_iMaxTrialDays);

            this.Title = AppHelper.Instance.ProductTitle;

            timSlide = new DispatcherTimer();
            timSlide.Interval = TimeSpan.FromSeconds(0.04);
            timSlide.Tick += new EventHandler(timSlide_Tick);

            ctrlSettings  = new ucSettings();
            ctrlVideoList = new ucVideoList();

            // The video list starts in the left pane and the right pane starts empty, so
            // SizeChanged keeps the scroll offset at 0 until Settings is opened.
            borderSlideLeft.Child = ctrlVideoList;
            borderSlideRight.Child = null;

            scrollMainMetro.ScrollToHorizontalOffset(0);

            ShowSplash();

            ProcessCommandLine();
        }

        private void ShowSplash()
        {
            wndSplashScreen splash = new wndSplashScreen();
            splash.Show();
            // Blocks the constructor, and with it the UI thread, for two seconds before the splash
            // is closed.
            Thread.Sleep(2000);
            splash.Close();
        }

        private void ProcessCommandLine()
        {
            // Element 0 is the program path, so a length above 1 means at least one user argument.
            // Only the first argument is checked, by a case-insensitive prefix match.
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                try
                {
                    string para = Environment.GetCommandLineArgs()[1];

                    if (para.ToLower().StartsWith("<help-switch>"))
                    {
                        AppHelper.Instance.CallHelp(null, "<help-topic>");
                    }
                }
                catch
                {
                }
            }
        }

        void Window_Initialized(object sender, EventArgs e)
        {
            InitializeWindow();
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When registration fails, the window closes and none of the later checks or settings
            // run.
            if (!appAssembly.CheckRegistration())
            {
                this.Close();
                return;
            }

            appAssembly.CheckUpgradeNotifier();

            // IsChecked is a nullable bool, so an indeterminate (null) checkbox counts as off.
            if (ctrlSettings.checkAutoMaximize.IsChecked == true)
            {
                this.WindowState = WindowState.Maximized;
            }

            if (ctrlSettings.checkAutoUpdate.IsChecked == true)
            {
                appAssembly.CheckUpdateAsync();
            }

            appAssembly.CheckVideoSitesAsync();
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // Calls the video list's cancel handler with null arguments to stop any download in
            // progress before the window goes away.
            ctrlVideoList.btnCancelDownload_Click(null, null);
            FinalizeWindow();
        }

        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                AppHelper.Instance.CallHelp(null, "<help-topic>");
            }
        }

        void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles between maximized and normal. It returns early so DragMove is
            // not also started.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                    // Only one of btnMaximize and btnNormalize is visible at a time, matching the
                    // current window state.
                    btnMaximize.Visibility = Visibility.Visible;
                    btnNormalize.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.WindowState = WindowState.Maximized;
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnNormalize.Visibility = Visibility.Visible;
                }

                return;
            }

            try
            {
                // DragMove throws if the left button is no longer pressed; that exception is
                // swallowed.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void btnNormalize_Click(object sender, RoutedEventArgs e)
        {
            btnNormalize.Visibility = Visibility.Collapsed;
            btnMaximize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
        }

        void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            btnMaximize.Visibility = Visibility.Collapsed;
            btnNormalize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Maximized;
        }

        void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void InitializeWindow()
        {
        }

        private void FinalizeWindow()
        {
        }

        void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowRegistrationDialog();
        }

        void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            SlideTo(ctrlSettings);
        }

        void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowUpdateDialog();
        }

        void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            AppHelper.Instance.CallHelp(null, "<help-topic>");
        }

        void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowAboutDialog();
        }

        void timSlide_Tick(object sender, EventArgs e)
        {
            iSlide_CurrentScrollOffset += incremental;

            scrollMainMetro.ScrollToHorizontalOffset(iSlide_CurrentScrollOffset);

            iSlide_StepCount++;

            // iSlide_StepCount goes from 0 to 11 before the timer stops, so eleven steps are
            // applied.
            if (iSlide_StepCount > 10)
            {
                timSlide.Stop();
            }
        }

        public void SlideTo(UserControl uc)
        {
            // Slides back to the video list only when the scroller is not already at 0. Asking for
            // the pane that is already shown, or for any other control type, does nothing.
            if (uc.GetType() == typeof(ucVideoList) && scrollMainMetro.HorizontalOffset > 0)
            {

                try
                {
                    borderSlideLeft.Child = uc;

                    iSlide_BeginScrollOffset = scrollMainMetro.ScrollableWidth;

                    iSlide_FinishScrollOffset = 0;

                    iSlide_CurrentScrollOffset = scrollMainMetro.HorizontalOffset;

                    // For example, a ScrollableWidth of 800 gives a step of -80 per tick, moving
                    // from the current offset toward 0.
                    incremental = (iSlide_FinishScrollOffset - iSlide_BeginScrollOffset) / 10;

                    iSlide_StepCount = 0;

                    timSlide.Start();
                }

                catch
                {
                } 
            }

            else if (uc.GetType() == typeof(ucSettings) && scrollMainMetro.HorizontalOffset == 0)
            {
                try
                {
                    borderSlideRight.Child = uc;

                    iSlide_BeginScrollOffset = 0;

                    iSlide_FinishScrollOffset = scrollMainMetro.ScrollableWidth;

                    iSlide_CurrentScrollOffset = scrollMainMetro.HorizontalOffset;

                    // For example, a ScrollableWidth of 800 gives a step of +80 per tick, moving
                    // from 0 toward the right pane.
                    incremental = (iSlide_FinishScrollOffset - iSlide_BeginScrollOffset) / 10;

                    iSlide_StepCount = 0;

                    timSlide.Start();
                }

                catch
                {

                } 
            }
        }

        void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a resize, jumps straight to whichever pane is shown: the right one when the
            // left pane is empty, or offset 0 when the right pane is empty. When both panes have
            // content, the offset is left unchanged.
            if (borderSlideLeft.Child == null)
            {
                scrollMainMetro.ScrollToHorizontalOffset(MainGrid.ActualWidth);

                return;
            }

            else if (borderSlideRight.Child == null)
            {
                scrollMainMetro.ScrollToHorizontalOffset(0);

                return;
            }
        }
    }
}
