/*
 * Shows the product's registration state and lets the user enter or paste a license key. The
 * EMREGSYSMODEL passed in picks one of two registration backends: the advanced-features model uses
 * RegSys4 and every other model uses RegSys. The constructor stores settings and runs one DNS
 * lookup. Window_Loaded then creates the chosen backend, calls InitRegistrationType to pick
 * purchase buttons from registry URLs, calls RefreshRegistrationDialog to show the status, and
 * loads up to three news items when online. btnCheckKey_Click normalizes the five key boxes with a
 * regex, registers the key with the active backend, stores accepted full or demo keys under the
 * registry value Key, shows the outcome and refreshes. DialogResult becomes true only from the two
 * start buttons or, when the dialog may not be closed freely, from a full or registered state.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;
using Ralbevel.Registration.RegSys4;
using RegSys = Ralbevel.Registration.RegSys;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Microsoft.Win32;

namespace Ralbevel.ApplicationAssembly
{
	/// <summary>
	/// Interaction logic for EMRegistrationDialog.xaml
	/// </summary>
	public partial class EMRegistrationDialog : Window
	{
		/// <summary>
		/// Day counts handed to the RegSys constructor in Window_Loaded; the constructor always
		/// overwrites both defaults with its arguments.
		/// </summary>
		private int demoDays = 2;
		private int trialDays = 5;
		
		/// <summary>
		/// Which way of getting a license the dialog offers; InitRegistrationType derives it from
		/// which registry URLs exist and then shows the matching buttons.
		/// </summary>
		private enum RegistrationType
		{
			/// <summary>
			/// Stays in effect when none of FreeURL, BuyURL or TrialURL is found, and the switch in
			/// InitRegistrationType has no case for it, so no acquisition button is shown.
			/// </summary>
			e_NOT_DEFINED = -1,
			e_FREE_VERSION = 0,
			e_FULL_WITH_DEMO = 1,
			e_FULL_WITHOUT_DEMO = 2
		}
		
		private RegistrationType registerType = RegistrationType.e_NOT_DEFINED;
		/// <summary>
		/// Set only by the IntPtr constructor, to give the window a native owner handle in place of
		/// a WPF Owner.
		/// </summary>
		private System.Windows.Interop.WindowInteropHelper helper;
		/// <summary>
		/// Result of the single DNS lookup made at construction; it decides whether Window_Loaded
		/// fetches news and is not checked again.
		/// </summary>
		private bool isConnected;
		/// <summary>
		/// Backend for every model except EMRegSysModelAdvancedFeatures; null until Window_Loaded
		/// and stays null under the advanced model.
		/// </summary>
		private Ralbevel.Registration.RegSys.RegSys registerRegSys;
		/// <summary>
		/// Backend for EMRegSysModelAdvancedFeatures only; null until Window_Loaded, so methods
		/// that read it have to run after the window has loaded.
		/// </summary>
		private Ralbevel.Registration.RegSys4.RegSys4 registerRegSys4;
		/// <summary>
		/// When false, the bottom button stack is hidden and btnClose_Click reports the license
		/// state through DialogResult.
		/// </summary>
		private bool closeAble;
		/// <summary>
		/// These three URLs come from the registry values TrialURL, BuyURL and FreeURL, and
		/// InitRegistrationType chooses registerType from which of them are non-null.
		/// </summary>
		private string sTrialKey;
		private  string sBuyKey;
		private string sFreeKey;
		/// <summary>
		/// Selects the backend and several display branches; it is compared against
		/// EMRegSysModelAdvancedFeatures and EMRegSysModelSerialWithDuration.
		/// </summary>
		private EMREGSYSMODEL    emRegSysModel;

		/// <summary>
		/// Stores the settings and fills the header. The backends are created in Window_Loaded, not
		/// here, so RefreshRegistrationDialog returns without effect if it is called before the
		/// window loads.
		/// </summary>
		public EMRegistrationDialog(Window          owner, 
                                    int             demodays, 
                                    int             trialdays, 
                                    EMREGSYSMODEL   emRegSysModel, 
                                    bool            closeAble = true)
		{
			this.InitializeComponent();
			this.closeAble = closeAble;
			this.Owner = owner;
            this.demoDays = demodays;
			this.trialDays = trialdays;
			
			this.emRegSysModel = emRegSysModel;
          	
			this.txtHeaderProduct.Text             = AppHelper.Instance.ProductTitle;
			this.dockKeyInfo.Visibility            = Visibility.Hidden;

            // Runs a blocking DNS lookup on the calling thread while the dialog is being
            // constructed; the result only gates LoadNews.
            this.isConnected                       = this.InternetConnection();
		}

        /// <summary>
        /// Variant for a native owner window: the chained constructor runs first with no WPF owner,
        /// then the interop helper attaches the handle.
        /// </summary>
        public EMRegistrationDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, bool closeAble = true)
			: this((Window) null, demodays, trialdays, emRegSysModel, closeAble)
		{
			this.helper = new System.Windows.Interop.WindowInteropHelper(this);
			this.helper.Owner = owner;
		}

        /// <summary>
        /// Creates the backend before InitRegistrationType and RefreshRegistrationDialog run,
        /// because the refresh returns early while its backend is null.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.closeAble)
			{
				this.stackButtons.Visibility = Visibility.Hidden;
			}
			
			// Only the advanced-features model gets RegSys4; every other model, SerialWithDuration
			// included, uses RegSys with the demo and trial day counts.
			if(this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
			{
				this.registerRegSys4 = new Ralbevel.Registration.RegSys4.RegSys4();
			}
			else
			{
		       this.registerRegSys  = new Ralbevel.Registration.RegSys.RegSys(demoDays, trialDays);
			}
			
		    // Order matters here. InitRegistrationType makes purchase buttons visible, and the
		    // refresh then hides them for a full or registered license. If the two calls were
		    // swapped, a registered user would see the buy buttons again.
		    this.InitRegistrationType ();
            this.RefreshRegistrationDialog();
			
            // Any exception from loading the news is traced and swallowed, so the dialog still
            // finishes loading.
            try
            {
                if (this.isConnected)
                {
                    this.LoadNews();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine (
                    string.Format ("Couldn't get the news: {0}", ex.Message), this.GetType().FullName);
            }
		}

        private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer pressed; the
        /// exception is ignored, so a quick click on the header does nothing.
        /// </summary>
        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
				this.DragMove();
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Owner is null when the dialog was built from a native owner handle, and then only the
        /// dialog itself is minimized.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
			this.WindowState = WindowState.Minimized;
			if (this.Owner != null)
			{
				this.Owner.WindowState = WindowState.Minimized;
			}
		}
		
        /// <summary>
        /// Acts only when the dialog may not be closed freely. It sets DialogResult to true for a
        /// FULL RegSys4 state or a REGISTERED RegSys state and to false otherwise, which closes a
        /// dialog shown with ShowDialog. When closeAble is true this handler sets nothing.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			if (!this.closeAble)
			{
                if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
                {
                    if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL)
                    {
					    this.DialogResult = true;
                    }
                    else
                    {
					    this.DialogResult = false;
                    }
                }
                else
                {
                    if (this.registerRegSys.RegState == Registration.RegSys.RegSys.RegStates.REGISTERED)
                    {
						this.DialogResult = true;
                    }
                    else
                    {
						this.DialogResult = false;
                    }
                }
			}
		}

        /// <summary>
        /// Counts a successful DNS resolution of the vendor host as being online; any exception,
        /// such as a missing network or a failed lookup, gives false.
        /// </summary>
        private bool InternetConnection()
        {
            try
            {
                System.Net.Dns.GetHostEntry("www.vendor.example");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts with only the Enter License Key button visible, then reads three URLs and shows
        /// the buttons that belong to the chosen registration type.
        /// </summary>
        private void InitRegistrationType()
        {
            this.btnEnterLicenseKey.Visibility = Visibility.Visible;
            this.btnStartDemoVersion.Visibility = Visibility.Hidden;
            this.btnGetDemoLicense.Visibility = Visibility.Hidden;
            this.btnBuyFullVersion.Visibility = Visibility.Hidden;
            this.btnGetFreeLicense.Visibility = Visibility.Hidden;
            this.btnStartFullVersion.Visibility = Visibility.Hidden;

            // Each lookup is handed the machine hive and the user hive; the checks below treat a
            // null result as an absent URL.
            this.sFreeKey = AppHelper.Instance.GetRegistryString("", "FreeURL", null,
                            new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            this.sTrialKey = AppHelper.Instance.GetRegistryString("", "TrialURL", null,
                            new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            this.sBuyKey = AppHelper.Instance.GetRegistryString("", "BuyURL", null,
                            new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

            // With no BuyURL value, the buy link falls back to the per-product registry lookup
            // below, which may also return null.
            if (this.sBuyKey == null)
            {
                var buyLink = CheckDigitalRiverBuyNow();
                if (buyLink != null)
                    this.sBuyKey = buyLink;
            }

            // Later checks override earlier ones, so a trial URL wins over a buy URL, which wins
            // over a free URL. For example, FreeURL and BuyURL both set gives e_FULL_WITHOUT_DEMO
            // and shows only the buy button.
            if (this.sFreeKey != null)
                this.registerType = RegistrationType.e_FREE_VERSION;
            if (this.sBuyKey != null)
                this.registerType = RegistrationType.e_FULL_WITHOUT_DEMO;
            if (this.sTrialKey != null)
                this.registerType = RegistrationType.e_FULL_WITH_DEMO;

            switch (this.registerType)
            {
                case RegistrationType.e_FREE_VERSION:
                    this.btnGetFreeLicense.Visibility = Visibility.Visible;
                    break;

                case RegistrationType.e_FULL_WITHOUT_DEMO:
                    this.btnBuyFullVersion.Visibility = Visibility.Visible;
                    break;

                // With a trial URL, both the trial button and the buy button are made visible.
                case RegistrationType.e_FULL_WITH_DEMO:
                {
                    this.btnGetDemoLicense.Visibility = Visibility.Visible;
                    this.btnBuyFullVersion.Visibility = Visibility.Visible;
                }
                break;
            }
        }

        /// <summary>
        /// Looks for a string value BuyURL under a per-product registry key, trying the machine
        /// hive first and the user hive second, and returns the first one found or null.
        /// </summary>
        private string CheckDigitalRiverBuyNow()
        {
            string buyNowUrl = null;
            var softwarePassportPath = System.IO.Path.Combine("Software", "Digital River", "SoftwarePassport", "Ralbevel Media GmbH");
            // The path ends in the product title and a subkey named 0, so the lookup follows the
            // same title shown in the header.
            var regPath = System.IO.Path.Combine(softwarePassportPath, AppHelper.Instance.ProductTitle, "0");

            foreach (var hiveKey in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (var settings = hiveKey.OpenSubKey(regPath))
                    {
                        // GetValueKind throws IOException when the value doesn't exist; that error
                        // and any other is traced, and the loop moves on to the next hive.
                        if (settings != null &&
                            settings.GetValueKind("BuyURL") == RegistryValueKind.String)
                        {
                            buyNowUrl = (string)settings.GetValue("BuyURL");
                            // Stops at the first hive holding a string value, so a machine-wide
                            // link takes precedence over a per-user one.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message, this.GetType().FullName + " " + System.IO.Path.Combine(regPath, "BuyURL"));
                }
            }

            return buyNowUrl;
        }

        /// <summary>
        /// Shows the key-entry panel and disables the start panel; btnCloseLicense_Click reverses
        /// all three changes.
        /// </summary>
        private void btnEnterLicenseKey_Click (object sender, RoutedEventArgs e)
        {
            this.borderLicense.Visibility = Visibility.Visible;
            this.borderStart.IsEnabled = false;
            this.btnMessage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Each URL button hands its registry URL to Process.Start only when IsValidUrl accepts it;
        /// otherwise it writes a trace line and nothing visible happens.
        /// </summary>
        private void btnGetFreeLicense_Click(object sender, RoutedEventArgs e)
        {
            if (this.sFreeKey.IsValidUrl())
            {
                System.Diagnostics.Process.Start(this.sFreeKey);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("FreeKey URL '{0}' is not a valid URL!", this.sFreeKey), GetType().FullName);
            }
        }

        private void btnGetDemoLicense_Click(object sender, RoutedEventArgs e)
        {
            if (this.sTrialKey.IsValidUrl())
            {
                System.Diagnostics.Process.Start(this.sTrialKey);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Trial URL '{0}' is not a valid URL!", this.sTrialKey), GetType().FullName);
            }
        }

        private void btnBuyFullVersion_Click(object sender, RoutedEventArgs e)
        {
            if (this.sBuyKey.IsValidUrl())
            {
                System.Diagnostics.Process.Start(this.sBuyKey);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Buy URL '{0}' is not a valid URL!", this.sBuyKey), GetType().FullName);
            }
        }


        /// <summary>
        /// Both start buttons close the dialog with a true result; RefreshRegistrationDialog
        /// controls when they are visible.
        /// </summary>
        private void btnStartDemoVersion_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnStartFullVersion_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Takes the first key-shaped text out of the clipboard, so surrounding text around the key
        /// is tolerated, and splits it into the five boxes.
        /// </summary>
        private void btnCopyFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            string sValidKey;
            // Clipboard content that isn't text is ignored, and the boxes keep their contents.
            if (System.Windows.Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
            {
                string s = System.Windows.Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();

                // The pattern isn't anchored, so it finds the first run of five six-character
                // groups anywhere in the text. IgnoreCase accepts lowercase letters, and ToUpper
                // then stores them in upper case.
                sValidKey = Regex.Match(s, @"[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}",
                                        RegexOptions.IgnoreCase).Value.ToUpper();

                // Match.Value is empty when nothing matches, which ends the handler without
                // touching the boxes.
                if (string.IsNullOrEmpty(sValidKey))
                    return;
				
				// A match is 5 groups × 6 characters + 4 hyphens = 34 characters long.
				if(sValidKey.Length != (6 * 5) + 4)
				{
					return;
				}
				
                // Splitting on the hyphens yields five six-character parts, one for each text box.
                string[] keys = sValidKey.Split('-');
				
				if(keys.Length != 5)
				{
					return;
				}
				
				txtKey1.Text = keys[0];
				txtKey2.Text = keys[1];
				txtKey3.Text = keys[2];
				txtKey4.Text = keys[3];
				txtKey5.Text = keys[4];
            }
        }

        /// <summary>
        /// Rebuilds the key from the five boxes joined with hyphens and checks its shape. It then
        /// registers the key with the active backend, shows a valid or invalid icon with a
        /// translated message, and always ends by refreshing the status area.
        /// </summary>
        private void btnCheckKey_Click(object sender, RoutedEventArgs e)
        {
            string key = this.txtKey1.Text + "-" + this.txtKey2.Text + "-" + this.txtKey3.Text 
                         + "-" + this.txtKey4.Text + "-" + this.txtKey5.Text;

            // A box with fewer than six characters, or with a character outside letters and
            // digits, breaks the pattern. For example, a five-character first box gives an empty
            // match and the invalid-key message without contacting any backend.
            string sValidKey = Regex.Match(key, @"[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}",
                                           RegexOptions.IgnoreCase).Value.ToUpper();

            if (string.IsNullOrEmpty(sValidKey))
            {
				this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
				this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
                this.dockKeyInfo.Visibility = Visibility.Visible;
                return;
            }

            // From here on the upper-cased matched key is used, both for registration and for the
            // value stored in the registry.
            key = sValidKey;
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                // registered becomes true only when RegisterSerial returns non-empty text without
                // the substring FAIL; an exception leaves it false.
                string lic_xml = string.Empty;
                bool registered = false;
                try
                {
                    lic_xml = this.registerRegSys4.RegisterSerial(key);
                    if (lic_xml != null && lic_xml.Length > 0 && !lic_xml.Contains("FAIL"))
                    {
                        registered = true;
                    }
                }
				catch(RegSys4Exception _ex)
				{
					if (_ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.LICENSE_ALREADY_EXISTS)
	                {
	                    // For an already existing license, the message depends on the backend's
	                    // current state: FULL reports a full key, and any other state reports a
	                    // demo key.
	                    if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL)
	                    {
	                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
	                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_FULLKEY");
	                        this.dockKeyInfo.Visibility = Visibility.Visible;
	                        // The translated button text is stripped of underscores, so the label
	                        // shows only plain words.
	                        this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
	                        if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
	                        {
	                            this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
	                        }
	                    }
	                    else
	                    {
	                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
	                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_DEMOKEY");
	                        this.dockKeyInfo.Visibility = Visibility.Visible;
	                        this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
	                        if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
	                        {
	                            this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
	                        }
	                    }
	                }
	                else if (_ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
	                {
	                    this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
	                    this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_REGISTER_NO_INTERNET");
	                    this.dockKeyInfo.Visibility = Visibility.Visible;
	                }
	                else if (_ex.Error == RegSys4Exception.REGSYS4_ERRORCODES.MAX_REGISTRATIONS_EXCEEDED)
	                {
	                    this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
	                    this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_MAX_REGISTRATIONS_EXCEEDED");
	                    this.dockKeyInfo.Visibility = Visibility.Visible;
	                }
				}
				
                // The returned XML is parsed to classify the license. Full and demo licenses are
                // saved under the registry value Key, while a license that only has features is
                // shown as a plugin key and is not saved.
                if (registered)
                {
                    if (lic_xml != null && lic_xml.Length > 0)
                    {
                        var lic = new Ralbevel.Registration.RegSys4.RegSys4XMLParser(lic_xml);
                        if (lic.IsFullLicense())
                        {
                            AppHelper.Instance.SetRegistryString(null, "Key", key);
                            this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_FULLKEY");
                            this.dockKeyInfo.Visibility = Visibility.Visible;
                            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                            if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                            {
                                this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                            }
                        }
                        else if (lic.IsDemo())
                        {
                            AppHelper.Instance.SetRegistryString(null, "Key", key);
                            this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_DEMOKEY");
                            this.dockKeyInfo.Visibility = Visibility.Visible;
                            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                            if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                            {
                                this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                            }
                        }
                        else if (lic.HasFeatures())
                        {
                            this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                            this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_PLUGINKEY");
                            this.dockKeyInfo.Visibility = Visibility.Visible;
                            this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                            if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                            {
                                this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                            }
                        }
                    }
                }
                else
                {
                    this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
                    this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
                    this.dockKeyInfo.Visibility = Visibility.Visible;
                }

            }
            else
            {
                // The RegSys backend returns a key type directly. Only DEMOKEY and FULLKEY are
                // written to the registry, so only those appear later as the current key in
                // RefreshRegistrationDialog.
                switch (this.registerRegSys.registerSerial(key))
                {
                    case RegSys.RegSys.KeyType.UNKOWN_BECAUSE_OFFLINE:
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_REGISTER_NO_INTERNET");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;
                    case RegSys.RegSys.KeyType.DEMOKEY:
                        AppHelper.Instance.SetRegistryString(null, "Key", key);
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_DEMOKEY");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                        if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                        {
                            this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                        }
                        break;

                    // ALREADYDEMO shows the invalid icon with the already-demo message and stores
                    // nothing.
                    case RegSys.RegSys.KeyType.ALREADYDEMO:
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_ALREADY_DEMO");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;

                    case RegSys.RegSys.KeyType.FULLKEY:
                        AppHelper.Instance.SetRegistryString(null, "Key", key);
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_FULLKEY");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                        if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                        {
                            this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                        }
                        break;

                    case RegSys.RegSys.KeyType.PLUGINKEY:
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_valid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_PLUGINKEY");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        this.btnCloseLicenseText.Text = TranslationManager.Instance.Translate("IDS_BTN_T0_CONTINUE").ToString();
                        if (this.btnCloseLicenseText.Text != null && this.btnCloseLicenseText.Text.Contains("_"))
                        {
                            this.btnCloseLicenseText.Text = this.btnCloseLicenseText.Text.Replace("_", "");
                        }
                        break;

                    case RegSys.RegSys.KeyType.INVALID:
                        this.imgKeyInfo.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/EMAssemblyDialogs/Images/key_invalid.png"));
                        this.txtKeyInfo.Text = TranslationManager.Instance.GetString("IDS_MSG_T0_INVALIDKEY");
                        this.dockKeyInfo.Visibility = Visibility.Visible;
                        break;
                }
            }
			// Runs after every outcome, invalid keys included, so the status text and buttons
			// match whatever the backend now reports.
			this.RefreshRegistrationDialog();
		}

        /// <summary>
        /// Hides the key panel and re-enables the start panel, undoing btnEnterLicenseKey_Click.
        /// </summary>
        private void btnCloseLicense_Click(object sender, RoutedEventArgs e)
        {
			this.borderLicense.Visibility = Visibility.Hidden;
			this.borderStart.IsEnabled = true;
			this.btnMessage.Visibility = Visibility.Visible;
		}
			
        /// <summary>
        /// Rebuilds the status area from the active backend's state. It is public so callers can
        /// refresh it, and it returns without effect until Window_Loaded has created that backend.
        /// </summary>
        public void RefreshRegistrationDialog()
		{
			if(this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures && this.registerRegSys4 == null)
				return;

			if(this.emRegSysModel != EMREGSYSMODEL.EMRegSysModelAdvancedFeatures && this.registerRegSys == null)
			{
				return;
			}

			// The expiry-date panel is shown only for the serial-with-duration model, although
			// txtKeyExpireDate is filled for full licenses under every model.
			if(this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
			{
				this.panelDate.Visibility = Visibility.Visible;
			}
			else
			{
				this.panelDate.Visibility = Visibility.Hidden;
			}
			// Reads the stored key without the hive list used in InitRegistrationType; a null
			// result shows the not-registered text in place of a key.
			string serial = AppHelper.Instance.GetRegistryString("", "Key", null, null);
			
			if(serial == null)
			{
				this.txtCurrentKey.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
			}
			else
			{
				this.txtCurrentKey.Text = serial;
			}

			// RegSys4 states are tested as one else-if chain, so at most one branch runs; a state
			// not listed leaves the previous texts in place.
			if(this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
			{
                if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.UNREGISTERED)
				{
					this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO)
				{
					// The T1 strings take the remaining day count as placeholder {0}; the expired
					// and trial branches pass 0.
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), this.registerRegSys4.GetRemainingRuntimeDays());
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(this.registerRegSys4.GetRemainingRuntimeDays());
					this.btnStartDemoVersion.Visibility = Visibility.Visible;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_DEMO_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
				}
				else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERD_DEMO)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), this.registerRegSys4.GetRemainingRuntimeDays());
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(this.registerRegSys4.GetRemainingRuntimeDays());
					this.btnStartDemoVersion.Visibility = Visibility.Visible;
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.REGISTERD_DEMO_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FREE_TRIAL_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
                else if (this.registerRegSys4.AppState == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL)
				{
					// The expiry date is today plus the remaining days; for example, 30 remaining
					// days shows the date 30 days ahead in the current culture's short date
					// format.
					int days = this.registerRegSys4.GetRemainingRuntimeDays();
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(days);
					if (days > 365)
					{
						this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_REGISTERED");
					}
					else
					{
						this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_REGISTERED");
					}
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
					this.txtKeyExpireDate.Text = newPeriodEnds.ToShortDateString();
					// A full license hides every acquisition button and offers only the start-full
					// button, overriding what InitRegistrationType showed.
					this.btnStartDemoVersion.Visibility = Visibility.Hidden;
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
					this.btnBuyFullVersion.Visibility = Visibility.Hidden;
					this.btnGetFreeLicense.Visibility = Visibility.Hidden;
					this.btnStartFullVersion.Visibility = Visibility.Visible;
				}
			}
			else
			{
				// RegSys states are tested with separate if statements, each comparing against a
				// different state, so at most one block applies.
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.UNREGISTERED)
				{
					this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_NOT_REGISTERED");
				}
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.FREEDEMO)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), this.registerRegSys.RemainingDemoDays);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(this.registerRegSys.RemainingDemoDays);
					this.btnStartDemoVersion.Visibility = Visibility.Visible;
				}
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.FREEDEMO_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_NOT_REGISTERED"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
				}
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.REGISTEREDDEMO)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), this.registerRegSys.RemainingDemoDays);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(this.registerRegSys.RemainingDemoDays);
					this.btnStartDemoVersion.Visibility = Visibility.Visible;
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.REGISTEREDDEMO_EXPIRED)
				{
					this.txtRegisterStatus.Text = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T1_REGISTRATION_DEMOLICENCE"), 0);
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_DEMOLICENCE");
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
				}
				if (this.registerRegSys.RegState == RegSys.RegSys.RegStates.REGISTERED)
				{
					// For a registered RegSys license, the shown expiry date comes from
					// RemainingUpdateDays, not from RemainingDemoDays.
					int days = this.registerRegSys.RemainingUpdateDays;
					DateTime newPeriodEnds = System.DateTime.Now;
					newPeriodEnds = newPeriodEnds.AddDays(days);
					if (days > 365)
					{
						this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_REGISTERED");
					}
					else
					{
						this.txtRegisterStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_REGISTERED");
					}
					this.txtLicenceType.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_REGISTRATION_FULLVERSION");
					this.txtKeyExpireDate.Text = newPeriodEnds.ToShortDateString();
					this.btnStartDemoVersion.Visibility = Visibility.Hidden;
					this.btnGetDemoLicense.Visibility = Visibility.Hidden;
					this.btnBuyFullVersion.Visibility = Visibility.Hidden;
					this.btnGetFreeLicense.Visibility = Visibility.Hidden;
					this.btnStartFullVersion.Visibility = Visibility.Visible;
				}
			}
        }

        /// <summary>
        /// Fetches a news XML string from the active backend and puts the text and link of the
        /// first three News elements into the three news slots.
        /// </summary>
        private void LoadNews()
        {
            string news = null;
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures && this.registerRegSys4 != null)
            {
				// A RegSys4Exception shows a non-blocking error dialog and leaves news null, so no
				// slot changes.
				try{
	                news = this.registerRegSys4.GetNewsXML();
				}
				catch(RegSys4Exception)
				{
					EMMessageDialog errorDlg = new EMMessageDialog (
									this,
									TranslationManager.Instance.Translate("IDS_DLG_T0_ERROR").ToString(),
									EMMessageDialogButtons.ButtonOk,
									EMMessageBoxImage.Error);
					errorDlg.Show();
            	}
            }
			else
			{
				news = this.registerRegSys.GetNewsXML();
			}
            if (news != null)
            {
                System.Xml.XmlTextReader reader = null;
                reader = new System.Xml.XmlTextReader(new System.IO.StringReader(news));
                // With a null XmlResolver, the reader doesn't resolve external resources that the
                // downloaded XML refers to.
                reader.XmlResolver = null;

                // i counts the News elements seen so far; title and url keep their last values
                // from one element to the next.
                int i = 0;
                string title = null;
                string url = null;

                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "News")
                    {
                        i++;
                    }

                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "TEXT")
                    {
                        // ReadElementContentAsString moves the reader past the element's end tag,
                        // so the URL check in the same pass already looks at the node after TEXT.
                        title = reader.ReadElementContentAsString();
                    }
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "URL")
                    {
                        url = reader.ReadElementContentAsString();
                    }

                    // The slot for the current News element is rewritten after every node, so it
                    // ends with the last TEXT and URL read before the next News element starts.
                    // Slot 2 briefly holds the first element's values until the second TEXT is
                    // read. Elements after the third change no slot.
                    if (i == 1)
                    {
                        this.txtNews1.Text = title;
                        this.btnNews1.Tag = url;
                    }

                    if (i == 2)
                    {
                        this.txtNews2.Text = title;
                        this.btnNews2.Tag = url;
                    }

                    if (i == 3)
                    {
                        this.txtNews3.Text = title;
                        this.btnNews3.Tag = url;
                    }
                }

                reader.Close();

            }
        }

        /// <summary>
        /// Each news button opens its stored URL only when IsWebLink accepts it; a slot that was
        /// never filled has a null Tag and is ignored.
        /// </summary>
        private void btnNews1_Click(object sender, RoutedEventArgs e)
        {
            if (!IsWebLink((string)this.btnNews1.Tag))
                return;
            System.Diagnostics.Process.Start((string)this.btnNews1.Tag);
        }

        private void btnNews2_Click(object sender, RoutedEventArgs e)
        {
            if (!IsWebLink((string)this.btnNews2.Tag))
                return;
            System.Diagnostics.Process.Start((string)this.btnNews2.Tag);
        }

        private void btnNews3_Click(object sender, RoutedEventArgs e)
        {
            if (!IsWebLink((string)this.btnNews3.Tag))
                return;
            System.Diagnostics.Process.Start((string)this.btnNews3.Tag);
        }

        /// <summary>
        /// Accepts only absolute http or https URIs; a file or mailto link, a relative path, an
        /// empty string or null all return false.
        /// </summary>
        private static bool IsWebLink(string link)
        {
            Uri uri;
            return !string.IsNullOrEmpty(link)
                && Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Only Left Ctrl is tested, so Right Ctrl+V doesn't trigger the paste. The event isn't
        /// marked handled, so the focused box still receives the key press.
        /// </summary>
        private void borderLicense_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.V)
            {
                this.btnCopyFromClipboard_Click (this, new RoutedEventArgs());
            }
        }

    }
}
