/*
 * Shows the application's About dialog, filling its text fields from the product settings, the
 * install files, the registry and the registration state, all inside the constructor. The
 * native-handle constructor chains to the WPF-owner constructor and then sets the native owner, so
 * all setup runs before ownership is attached. The EULA and privacy buttons stay visible only when
 * their registry URLs exist, and their click handlers read the same registry values again to open
 * them. The remaining handlers let the borderless window be dragged, minimized or closed.
 */
namespace Ralbevel.ApplicationAssembly
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// About dialog of the application
    /// </summary>
    public partial class EMAboutDialog : Window
    {
        #region Private Members

        /// <summary>
        /// hold the REG model for the client application
        /// </summary>
        private SyreFenAssembly.EMREGSYSMODEL emRegSysModel;
        /// <summary>
        /// Keeps the interop helper that ties this window to a native owner handle; only the IntPtr
        /// constructor sets it.
        /// </summary>
        private WindowInteropHelper helper;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor with a native owner window
        /// </summary>
        public EMAboutDialog(IntPtr owner, int demodays, int trialdays, SyreFenAssembly.EMREGSYSMODEL emRegSysModel)
            : this(null, demodays, trialdays, emRegSysModel)
        {
            // The chained constructor passed a null WPF owner, so ownership is set here through
            // the native handle instead.
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }


        /// <summary>
        /// Constructor with a WPF owner window
        /// </summary>
        public EMAboutDialog(Window owner, int demodays, int trialdays, SyreFenAssembly.EMREGSYSMODEL emRegSysModel)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.emRegSysModel = emRegSysModel;
            this.txtHeaderProduct.Text = ApplicationUtils.AppHelper.Instance.ProductTitle;

            this.txtAboutProduct.Text = ApplicationUtils.AppHelper.Instance.ProductTitle;


            string version = null;
            string setupXmlPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml");
            try
            {
                // try to load the version information from the install.xml file in 
                // the application folder
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.Load(setupXmlPath);
                System.Xml.XmlElement xRoot = xDoc.DocumentElement;
                version = xRoot.SelectSingleNode("/InstallData/SetupVersion/@Value").Value;
            }
            catch
            {
                // Any failure, such as a missing file or a missing attribute node whose Value
                // access throws, leaves version null so the next source is tried.
                version = null;
            }
            if (string.IsNullOrEmpty(version))
            {
                // the installation version information could not be loaded, try to read it from the
                // registry
                version = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "InstallVersion", null, Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser);
            }
            if (string.IsNullOrEmpty(version))
            {
                // the installation version still could not be determined, try with the version number
                // of the EntryAssembly
                version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            this.txtProductVersion.Text = version;


            try
            {
                // Reads the installed version of a fixed strong-named assembly from the GAC; on
                // failure the error is only traced and the text keeps its XAML default.
                this.txtPortalParserVersion.Text = ApplicationUtils.AppHelper.GetGACVersion("HDX4VideoSites, Version=1.0.8.124, Culture=neutral, PublicKeyToken=b33f3752cf2ac3e6").ToString();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Couldn't get HDX4VideoSites version from GAC: {0}", e.Message), "Ralbevel.ApplicationAssembly.EMAboutDialog");
            }

            string currentKey = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "Key", null, null);
            // Only a null key shows the localized "not registered" text; an empty string is shown
            // as is.
            if (currentKey == null)
            {
                this.txtCurrentKey.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
            }
            else
            {
                this.txtCurrentKey.Text = currentKey;
            }

            this.txtAboutCopyright.Text = ApplicationUtils.AppHelper.Instance.ProductCopyright;
            this.txtAboutCompany.Text = ApplicationUtils.AppHelper.Instance.ProductTrademark;

            // The advanced-features model takes its expiry from the RegSys4 license end date, and
            // the other models compute it from day counts in RegSys.
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                Ralbevel.Registration.RegSys4.RegSys4 RegSys4 = new Ralbevel.Registration.RegSys4.RegSys4();
                DateTime? dtEnd = RegSys4.GetLicenseEndDate();
                if (!dtEnd.HasValue)
                {
                    // With no license end date, today's date is shown instead.
                    dtEnd = new DateTime?(DateTime.Today);
                }

                if (RegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERD_DEMO)
                {
                    this.panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (RegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERD_DEMO)
                {
                    this.txtKeyExpireDate.Text = dtEnd.Value.ToShortDateString();
                    this.panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.txtKeyExpireDate.Text = dtEnd.Value.ToShortDateString();
                }
            }
            else
            {
                Ralbevel.Registration.RegSys.RegSys RegSys = new Ralbevel.Registration.RegSys.RegSys(demodays, trialdays);
                // For a registered copy the date is now plus the remaining update days, so 30
                // remaining days gives a date 30 days ahead. The date panel is shown only for the
                // serial-with-duration model.
                if (RegSys.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTERED)
                {
                    DateTime date = DateTime.Now;
                    date = date.AddDays(RegSys.RemainingUpdateDays);
                    this.txtKeyExpireDate.Text = date.ToShortDateString();
                    if (this.emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
                    {
                        this.panelDate.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.panelDate.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // For an unregistered copy the date is now plus the remaining demo days, and
                    // the panel keeps whatever visibility the XAML gives it.
                    DateTime date = DateTime.Now;
                    date = date.AddDays(RegSys.RemainingDemoDays);
                    this.txtKeyExpireDate.Text = date.ToShortDateString();
                }
            }

            string eulaURL = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LicenseURL", null, Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser);
            // With no EULA URL registered, its button is hidden, so its click handler is reached
            // only when a URL was present when the dialog was built.
            if (string.IsNullOrEmpty(eulaURL))
            {
                this.btnEula.Visibility = System.Windows.Visibility.Collapsed;
            }

            string privacyURL = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicyURL", null, Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser);
            if (string.IsNullOrEmpty(privacyURL))
            {
                this.btnPrivacyPolicy.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

        #region Event handler

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so the exception is swallowed
        /// to keep header clicks harmless.
        /// </summary>
        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            { /* doesn't matter */ }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; a result that is already
            // set is left unchanged.
            if (!this.DialogResult.HasValue)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Minimizing the dialog also minimizes its WPF owner; a native owner set through the
        /// helper is not affected.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Set minimized state
            this.WindowState = WindowState.Minimized;

            if (this.Owner != null)
            {
                // Minimize main window as well
                this.Owner.WindowState = WindowState.Minimized;
            }
        }

        private void btnEula_Click(object sender, RoutedEventArgs e)
        {
            // The URL is read again at click time rather than cached; a null value does nothing
            // and any other value is handed to the shell to open.
            string URLString = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LicenseURL", null, Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser);

            if (URLString != null)
            {
                System.Diagnostics.Process.Start(URLString);
            }
        }

        private void btnPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            string URLString = ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicyURL", null, Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser);

            if (URLString != null)
            {
                System.Diagnostics.Process.Start(URLString);
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void btnCloseAbout_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The trademark text itself is treated as the link target and is opened through the shell
        /// when it is non-empty.
        /// </summary>
        private void txtAboutCompany_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string URLString = ApplicationUtils.AppHelper.Instance.ProductTrademark;

            if (URLString != null && URLString.Length > 0)
            {
                System.Diagnostics.Process.Start(URLString);
            }
        }

        #endregion
    }
}
