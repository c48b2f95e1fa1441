/*
 * Shows the installed product version, asks a registration object whether a newer setup exists,
 * and offers to download and start it, along with up to three news items. The constructor works
 * out the installed version and probes the network once. Window_Loaded then creates either RegSys4
 * or RegSys, fetches the update XML and hands it to bgUpdater_Done, which compares versions and
 * switches the buttons. Clicking update streams the setup through HttpFtpWebClient into a temp
 * file. When the download completes, the file's Authenticode signature is checked before it is
 * started and the owner window is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.ComponentModel;
using System.Net;
using System.Diagnostics;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using Microsoft.Win32;
using Ralbevel.ApplicationUtils;
using System.Reflection;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMUpdateDialog : Window
    {
        /// <summary>
        /// Holds the native owner handle when the dialog is opened from a window handle rather than
        /// a WPF window.
        /// </summary>
        private WindowInteropHelper helper = null;
        /// <summary>
        /// Only one of these two is created in Window_Loaded, chosen by emRegSysModel; LoadNews
        /// uses the same one afterwards.
        /// </summary>
        private RegSys updateRegSys = null;
        private RegSys4 updateRegSys4 = null;
        /// <summary>
        /// RegSysModelAdvancedFeatures selects RegSys4; any other value selects RegSys.
        /// </summary>
        private SyreFenAssembly.EMREGSYSMODEL emRegSysModel;

        /// <summary>
        /// Defaults are always overwritten by the constructor and are only passed on to the RegSys
        /// constructor.
        /// </summary>
        private int demoDays = 2;
        private int trialDays = 5;

        /// <summary>
        /// Created and wired in Window_Loaded; the close and cancel handlers check it for null
        /// before touching it.
        /// </summary>
        private BackgroundWorker bgUpdater = null;
        /// <summary>
        /// Filled by bgUpdater_Done from the update XML: null when no XML was parsed, empty string
        /// when an element was absent.
        /// </summary>
        private string sVersion;
        private string sUrl;
        private string sChangeLogUrl;
        private string sUpgradeCode;

        /// <summary>
        /// Stays null when offline or when RegSys4 throws, which makes bgUpdater_Done report the
        /// installed version as the latest.
        /// </summary>
        private string updateInfoXML;
        /// <summary>
        /// Shared by btnUpdateNow_Click, which downloads to this path, and RunUpdate, which
        /// verifies and starts the file there.
        /// </summary>
        private string tempUpdatePath;

        /// <summary>
        /// Kept in a field so Window_Closing and btnCancelUpdate_Click can cancel a running
        /// download.
        /// </summary>
        private HttpFtpWebClient wClient = null;

        /// <summary>
        /// Set once in the constructor; Window_Loaded checks it before asking for update info and
        /// news.
        /// </summary>
        private bool isConnected;


        /// <summary>
        /// Chains with a null WPF owner and then sets the native owner through WindowInteropHelper,
        /// so Owner stays null and the code that minimizes or closes Owner does nothing for this
        /// kind of owner.
        /// </summary>
        public EMUpdateDialog(IntPtr owner, int demodays, int trialdays, SyreFenAssembly.EMREGSYSMODEL emRegSysModel) :
            this((Window)null, demodays, trialdays, emRegSysModel)
        {
            helper = new WindowInteropHelper(this);
            helper.Owner = owner;
        }

        /// <summary>
        /// Version lookup tries three sources in order: install.xml next to the executable, then
        /// the registry value InstallVersion, then the entry assembly's version. A null or empty
        /// result moves on to the next source.
        /// </summary>
        public EMUpdateDialog(Window owner, int demodays, int trialdays, SyreFenAssembly.EMREGSYSMODEL emRegSysModel)
        {
            // Required to initialize variables
            InitializeComponent();

            this.emRegSysModel = emRegSysModel;

            // Setting the owner of the window
            Owner = owner;

            demoDays = demodays;
            trialDays = trialdays;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;


            // Get the current version of the application.
            // Can not use application here, because we would get the DLLs version value.

            // look at the install.xml that has the installation setup version
            string currentAppVersion = null;

            string xmlpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml");

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlpath);

                XmlElement root = doc.DocumentElement;
                // A missing attribute gives a null node, and the resulting NullReferenceException
                // lands in the catch just like a missing or malformed file.
                XmlNode node = root.SelectSingleNode("/InstallData/SetupVersion/@Value");

                currentAppVersion = node.Value;
            }
            catch
            {
                currentAppVersion = null;
            }

            // fall back to the installation version from the registry
            if (string.IsNullOrEmpty(currentAppVersion))
            {
                // Called with an empty subkey and both LocalMachine and CurrentUser; which hive
                // wins is decided inside AppHelper.
                currentAppVersion = AppHelper.Instance.GetRegistryString(@"", "InstallVersion",
                                                                         null, Registry.LocalMachine,
                                                                         Registry.CurrentUser);
            }

            // fall back to the assembly executable version        
            if (string.IsNullOrEmpty(currentAppVersion))
            {
                currentAppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            // Shown as the installed version and later copied into txtAvailableVersion when no
            // newer version is found.
            txtProductVersion.Text = currentAppVersion;

            // Any exception from the DNS lookup counts as offline, so the check runs once,
            // synchronously, while the dialog is being built.
            isConnected = InternetConnection();
        }

        /// <summary>
        /// Runs after the window is shown. The registration object must exist before the update and
        /// news calls, and the update buttons are hidden first so they only reappear when
        /// bgUpdater_Done finds a newer version.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                updateRegSys4 = new RegSys4();
            }
            else
            {
                updateRegSys = new RegSys(demoDays, trialDays);
            }

            // temporary path for the setup update
            string setupFile = AppHelper.Instance.ProductTitle + " Update.exe";
            // For example, a product title of "Foo" gives a temp-folder path ending in "Foo
            // Update.exe"; an earlier download there is overwritten.
            tempUpdatePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), setupFile);

            bgUpdater = new BackgroundWorker();
            bgUpdater.DoWork            += new DoWorkEventHandler(bgUpdater_DoWork);
            bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);

            // Hide updater buttons
            btnUpdateNow.Visibility = Visibility.Hidden;
            btnShowChangeLog.Visibility = Visibility.Hidden;      
      
            if (isConnected)
            {
                if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
                {
                    try {
                        // A RegSys4Exception leaves updateInfoXML null and shows a modeless error
                        // dialog, and processing still continues to bgUpdater_Done.
                        updateInfoXML = updateRegSys4.GetUpdateInfoXML();

                    } catch (RegSys4Exception) {
                        EMMessageDialog dlg = new EMMessageDialog(this, Ralbevel.Localization.TranslationManager.Instance.Translate("IDS_DLG_T0_ERROR").ToString(),
                            SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                        dlg.Show();
                    }
                }
                else
                {
                    updateInfoXML = updateRegSys.GetUpdateInfoXML();
                }
                // Runs synchronously on the UI thread; the BackgroundWorker events wired above are
                // not used to get here.
                bgUpdater_Done();
            }
            else
            {
                // With updateInfoXML still null, this only sets the "latest version" text and
                // keeps the buttons hidden.
                bgUpdater_Done();
            }
            if (isConnected)
            {
                try
                {
                    // Any exception from fetching or parsing news is only traced, so the update
                    // part of the dialog stays usable.
                    LoadNews();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Couldn't get the news: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
                }
            }
        }


        /// <summary>
        /// Stops pending work before the window goes away; a cancelled download raises
        /// DownloadFileCompleted with Cancelled set, so the setup is not started.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // cancel background thread
            if ((bgUpdater != null) && (bgUpdater.IsBusy == true))
            {
                if (bgUpdater.WorkerSupportsCancellation == true)
                {
                    bgUpdater.CancelAsync();
                }
                else
                {
                    bgUpdater.Dispose();
                }
            }

            // cancel file download
            if ((wClient != null) && (wClient.IsBusy == true))
            {
                wClient.CancelAsync();
            }
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Also minimizes a WPF owner so the application goes down together with the dialog.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;

            if (Owner != null)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Resolves a fixed host name through DNS; success is taken as being online, although
        /// nothing is downloaded here.
        /// </summary>
        private bool InternetConnection()
        {
            try{
                System.Net.Dns.GetHostEntry("www.ralbevel.example");
                return true;
            }catch{
                return false;
            }

        }

        private void bgUpdater_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        private void bgUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Parses updateInfoXML into the four fields and decides which state the update area shows.
        /// It returns early when an update is available; every other path falls through to the
        /// "latest" state.
        /// </summary>
        private void bgUpdater_Done()
        {
            // Reset values
            this.sVersion = null;
            this.sUrl = null;
            this.sChangeLogUrl = null;
            this.sUpgradeCode = null;

            // Update information available?
            if (updateInfoXML != null)
            {
                // Parse returned XML
                try
                {
                    // The XML is expected to hold an UpdateInfo element directly under the root;
                    // parse errors are swallowed and leave the fields null.
                    XElement root = XElement.Parse(updateInfoXML);
                    XElement el = root.XPathSelectElement("UpdateInfo");
                    if (el != null)
                    {
                        // Version
                        sVersion = el.Element("Version") != null ? el.Element("Version").Value : "";

                        // Url
                        sUrl = el.Element("Url") != null ? el.Element("Url").Value : "";

                        // Change Log Url
                        sChangeLogUrl = el.Element("ChangeLogUrl") != null ? el.Element("ChangeLogUrl").Value : "";

                        // Upgrade Code
                        sUpgradeCode = el.Element("UpgradeCode") != null ? el.Element("UpgradeCode").Value : "";
                    }
                }
                catch { }
            }



            // Stays false unless both version strings exist and the server version is strictly
            // newer.
            bool bUpdateAvailable = false;

            // check if the actual product is okay
            // this reads out the version of the install used for the setup
            string currentAppVersion = null;

            // Only install.xml is read here, without the registry or assembly fallbacks, so if
            // that file is unreadable no update is ever offered.
            string xmlpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml");

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlpath);

                XmlElement root = doc.DocumentElement;
                XmlNode node = root.SelectSingleNode("/InstallData/SetupVersion/@Value");

                currentAppVersion = node.Value;
            }
            catch
            {
                currentAppVersion = null;
            }

            if (!string.IsNullOrEmpty(sVersion) && !string.IsNullOrEmpty(currentAppVersion))
            {
                bUpdateAvailable = VersionCheck(currentAppVersion, sVersion);
            }

            // check if URL has a value and the content starts with http://, https:// or ftp:///
            if (!string.IsNullOrEmpty(sUrl))
            {
                if (sUrl.StartsWith("http") || sUrl.StartsWith("ftp"))
                {
                    if (bUpdateAvailable)
                    {
                        // set translation
                        txtUpdateStatus.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_UPDATE_AVAILABLE");

                        // Show update buttons
                        btnUpdateNow.Visibility = Visibility.Visible;
                        btnShowChangeLog.Visibility = Visibility.Visible;

                        if (!string.IsNullOrEmpty(sVersion))
                        {
                            txtAvailableVersion.Text = sVersion;
                        }

                        // Returning here skips the "latest" branch below.
                        return;
                    }
                }
            }

            // set translation
            txtUpdateStatus.Text = Ralbevel.Localization.TranslationManager.Instance.GetString("IDS_DLG_T0_UPDATE_IS_LATEST");

            // Hide update buttons
            btnUpdateNow.Visibility = Visibility.Hidden;
            btnShowChangeLog.Visibility = Visibility.Hidden;

            // Set available version
            txtAvailableVersion.Text = txtProductVersion.Text;
        }

        #region Helper methods

        private bool VersionCheck(string clientVersion, string serverVersion)
        {
            bool update = false;

            if (clientVersion == null || serverVersion == null)
            {
                return false;
            }

            // Convert the version strings to integer values
            int myMajor, myMinor, myYear, myDatecode;
            ConvertVersionToInt(clientVersion, out myMajor, out myMinor, out myYear, out myDatecode);

            // Convert the version strings to integer values
            int serverMajor, serverMinor, serverYear, serverDatecode;
            ConvertVersionToInt(serverVersion, out serverMajor, out serverMinor, out serverYear, out serverDatecode);

            // Compare the values
            if ((myMajor < serverMajor)
                || ((myMajor == serverMajor) && (myMinor < serverMinor))
                || ((myMajor == serverMajor) && (myMinor == serverMinor) && (myYear < serverYear))
                || ((myMajor == serverMajor) && (myMinor == serverMinor) && (myYear == serverYear) && (myDatecode < serverDatecode)))
            {
                update = true;
            }

            return update;
        }

         /// <summary>
         /// Splits on '.' or ',' and parses each group as decimal. Groups beyond the fourth are
         /// ignored and missing groups stay 0, so "2,5" gives 2, 5, 0, 0. A non-digit character
         /// makes Convert.ToInt32 throw a FormatException.
         /// </summary>
         private void ConvertVersionToInt(string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion)
         {
             // Init start values
             iMajorVersion = 0;
             iMinorVersion = 0;
             iYearVersion = 0;
             iDateVersion = 0;

             // We start with the first set of numbers
             int currentCollection = 1;

             // Start position in the version string
             int start = 0;

             // Each character of the version string
             string _strEachNumber = null;

             // Check all characters of the version string
             for (int i = 0; i < sVersion.Length; i++)
             {
                 // Check for . or , character
                 if ((sVersion[i] != ',') && (sVersion[i] != '.'))
                 {
                     // We are still in the same set of numbers
                     if (currentCollection == 1)
                     {
                         // The group is reparsed after each added digit, so "12" yields 1 and then
                         // 12; the value left when the separator arrives is the group's value.
                         _strEachNumber += sVersion[i];
                         iMajorVersion = Convert.ToInt32(_strEachNumber, 10);
                     }
                     if (currentCollection == 2)
                     {
                         _strEachNumber += sVersion[i];
                         iMinorVersion = Convert.ToInt32(_strEachNumber, 10);
                     }
                     if (currentCollection == 3)
                     {
                         _strEachNumber += sVersion[i];
                         iYearVersion = Convert.ToInt32(_strEachNumber, 10);
                     }
                     if (currentCollection == 4)
                     {
                         _strEachNumber += sVersion[i];
                         iDateVersion = Convert.ToInt32(_strEachNumber, 10);
                     }

                     start++;
                 }
                 else // End of number collection reached
                 {
                     // Increase version collection
                     currentCollection++;

                     // Clearing the buffer starts the next group from empty; two separators in a
                     // row skip a group, leaving it at 0.
                     start = 0;
                     _strEachNumber = null;
                 }
             }
         }

        #endregion

        #region Update procedure

        /// <summary>
        /// Returns true only if the downloaded file passed the signature check and Process.Start
        /// did not throw. UpdateFileCompletedCallback uses false to keep the application open.
        /// </summary>
        private bool RunUpdate()
        {
            Process p = new Process();

            p.StartInfo.FileName = tempUpdatePath;

            try
            {
                // Only a setup whose signature Windows trusts is started.
                if (!IsSignatureTrusted(tempUpdatePath))
                {
                    return false;
                }
                // Starts the setup at tempUpdatePath, which must already hold the finished
                // download.
                p.Start();
            }
            catch
            {
                // Any exception from the signature check or the start is reported as false rather
                // than rethrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// The action GUID passed to WinVerifyTrust, named by this field after the Windows generic
        /// Authenticode verification policy.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Field order must match the native struct, because layout is sequential. CharSet.Unicode
        /// marshals the path as a wide-character string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Sequential layout mirroring the native WinVerifyTrust data block; zeroed fields such as
        /// the revocation and state-action settings are passed as 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Returns 0 when the file's signature is verified under the chosen action; any other value
        /// counts as untrusted.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid pgActionID, [In] ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True only when the file carries an Authenticode signature that is intact and chains to
        /// a root Windows trusts.
        /// </summary>
        private static bool IsSignatureTrusted(string filePath)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            // cbStruct carries the marshaled size, which WinVerifyTrust reads to know which layout
            // it was given.
            fileInfo.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            fileInfo.pcwszFilePath = filePath;

            WINTRUST_DATA data = new WINTRUST_DATA();
            data.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
            data.dwUIChoice = 2;      // WTD_UI_NONE
            data.dwUnionChoice = 1;   // WTD_CHOICE_FILE
            // The file-info struct is copied into unmanaged memory because WINTRUST_DATA refers to
            // it by pointer; dwUnionChoice 1 tells the API to read pFile as that struct.
            data.pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            Marshal.StructureToPtr(fileInfo, data.pFile, false);

            try
            {
                Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                // A window handle of -1 is the documented value for no interactive trust dialog.
                return WinVerifyTrust(new IntPtr(-1), ref action, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the path string marshaled by StructureToPtr before the
                // block itself is freed; both run in finally, so they also run when the call
                // throws.
                Marshal.DestroyStructure(data.pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(data.pFile);
            }
        }

        #endregion

        /// <summary>
        /// Switches to the progress view and starts an asynchronous download of sUrl into
        /// tempUpdatePath. The rest happens in the two callbacks wired here.
        /// </summary>
        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            progressUpdate.Value = 0;
            gridProgress.Visibility = Visibility.Visible;

            btnUpdateNow.Visibility = Visibility.Hidden;
            btnCancelUpdate.Visibility = Visibility.Visible;

            // The button is only shown after sUrl passed the http/ftp prefix test in
            // bgUpdater_Done.
            Uri fileUri = new Uri(sUrl);
            // A new client is created on each click, replacing any earlier one stored in wClient.
            wClient = new HttpFtpWebClient();

            // Connect events
            wClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(UpdateProgressCallback);
            wClient.DownloadFileCompleted   += new System.ComponentModel.AsyncCompletedEventHandler(UpdateFileCompletedCallback);

            // Start file download
            wClient.DownloadFileAsync(fileUri, tempUpdatePath);
        }

        /// <summary>
        /// Restores the update button and hides the progress view before cancelling, the same
        /// cancellation used by Window_Closing.
        /// </summary>
        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            gridProgress.Visibility = Visibility.Hidden;

            btnUpdateNow.Visibility = Visibility.Visible;
            btnCancelUpdate.Visibility = Visibility.Hidden;

            // cancel background thread
            if ((bgUpdater != null) && (bgUpdater.IsBusy == true))
            {
                if (bgUpdater.WorkerSupportsCancellation == true)
                {
                    bgUpdater.CancelAsync();
                }
                else
                {
                    bgUpdater.Dispose();
                }
            }

            // cancel file download
            if ((wClient != null) && (wClient.IsBusy == true))
            {
                wClient.CancelAsync();
            }
        }

        /// <summary>
        /// Hands the change-log URL to Process.Start; nothing happens when the XML gave none.
        /// </summary>
        private void btnShowChangeLog_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(sChangeLogUrl))
            {
                Process.Start(sChangeLogUrl);
            }
        }

        private void btnCloseUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Callback

        /// <summary>
        /// WebClient may raise this event off the UI thread, so the handler re-posts itself to the
        /// Dispatcher before touching the progress bar.
        /// </summary>
        private void UpdateProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (!(this.CheckAccess()))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Net.DownloadProgressChangedEventHandler(UpdateProgressCallback), sender, e);
                return;

            }

            progressUpdate.Minimum = 0;
            // The maximum is reset on every event from the reported total, so the bar scales to
            // whatever size the download announces.
            progressUpdate.Maximum = (double)e.TotalBytesToReceive;
            progressUpdate.Value = (double)e.BytesReceived;
        }

        /// <summary>
        /// A cancelled or failed download returns early, leaving the progress view on screen and
        /// the application running.
        /// </summary>
        private void UpdateFileCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled == true || e.Error != null)
            {
                return;
            }

            // all done - lets update!
            // The application stays open when the update could not be started.
            if (!RunUpdate())
            {
                return;
            }

            // Close main application
            if (Owner != null)
            {
                // Closing the WPF owner shuts down the main window after the setup has started;
                // with a native owner, Owner is null and nothing is closed.
                Owner.Close();
            }
        }

        #endregion


        #region News methods
        /// <summary>
        /// Fetches the news XML from the same registration object used for updates and fills up to
        /// three text and button pairs. A RegSys4Exception only shows a modeless error dialog;
        /// RegSys exceptions go to the caller's catch in Window_Loaded.
        /// </summary>
        private void LoadNews()
        {
            string xmlnews = null;

            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                try {
                    xmlnews = updateRegSys4.GetNewsXML();

                } catch (RegSys4Exception) {
                    EMMessageDialog dlg = new EMMessageDialog(this, Ralbevel.Localization.TranslationManager.Instance.Translate("IDS_DLG_T0_ERROR").ToString(),
                        SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error);
                    dlg.Show();
                }
            }
            else
            {
                xmlnews = updateRegSys.GetNewsXML();
            }

            if (xmlnews != null)
            {
                //Declare objects
                XmlTextReader objXMLReader = null;

                //Instantiate objects
                objXMLReader = new XmlTextReader(new StringReader(xmlnews));
                // With a null resolver, external resources referenced by the news XML are not
                // resolved.
                objXMLReader.XmlResolver = null;

                int iNumNews = 0;
                string sNewsText = null;
                string sNewsUrl = null;

                // We have to iterate over all the nodes to get the three news entries
                // because ReadElementContentAsString will advance the XMLTextReader to the Node after the current node
                // thus resulting in missing out one news entry
                while (objXMLReader.Read())
                {
                    // Each News element raises the counter, and values are written to the slot for
                    // the current count on every pass. A fourth and later entry therefore changes
                    // nothing. Because ReadElementContentAsString moves past the TEXT element, a
                    // URL right after it is caught by the second test in the same pass.
                    if ((objXMLReader.NodeType == XmlNodeType.Element) && (objXMLReader.Name == "News"))
                    {
                        iNumNews++;
                    }

                    if ((objXMLReader.NodeType == XmlNodeType.Element) && (objXMLReader.Name == "TEXT"))
                    {
                        //Reader positioned now at the first element
                        sNewsText = objXMLReader.ReadElementContentAsString();
                    }

                    if ((objXMLReader.NodeType == XmlNodeType.Element) && (objXMLReader.Name == "URL"))
                    {
                        sNewsUrl = objXMLReader.ReadElementContentAsString();
                    }

                    // Set the values
                    if (iNumNews == 1)
                    {
                        // For example, after the first News element with TEXT "a" and URL "u",
                        // slot 1 shows "a" and btnNews1 carries "u" in its Tag.
                        txtNews1.Text = sNewsText;
                        btnNews1.Tag  = sNewsUrl;
                    }
                    else if (iNumNews == 2)
                    {
                        txtNews2.Text = sNewsText;
                        btnNews2.Tag  = sNewsUrl;
                    }
                    else if (iNumNews == 3)
                    {
                        txtNews3.Text = sNewsText;
                        btnNews3.Tag  = sNewsUrl;
                    }    
                }

                // Closing the reader also closes the StringReader it wraps.
                objXMLReader.Close();
            }
        }

        /// <summary>
        /// The Tag holds the URL set by LoadNews; a null or empty Tag means there is nothing to
        /// open.
        /// </summary>
        private void btnNews1_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((string)btnNews1.Tag))
            {
                return;
            }

            Process.Start((string)btnNews1.Tag);
        }

        private void btnNews2_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((string)btnNews2.Tag))
            {
                return;
            }

            Process.Start((string)btnNews2.Tag);
        }

        private void btnNews3_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((string)btnNews3.Tag))
            {
                return;
            }

            Process.Start((string)btnNews3.Tag);
        }
        #endregion
    }

    /// <summary>
    /// WebClient subclass that switches FTP downloads to active mode and leaves other schemes to
    /// the default request type.
    /// </summary>
    internal class HttpFtpWebClient : WebClient
    {

        protected override WebRequest GetWebRequest(Uri address)
        {
            // For an http or https address the cast to FtpWebRequest throws InvalidCastException,
            // which sends control to the catch.
            try
            {
                // try an FTP request
                FtpWebRequest request = (FtpWebRequest)base.GetWebRequest(address);
                // Active mode makes the FTP server connect back to the client for the data
                // transfer.
                request.UsePassive = false;
                return request;
            }
            catch
            {
                // not FTP, so must be HTTP
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                // A second request is created here because the first one was dropped when the cast
                // failed.
                return request;
            }
        }
    }
}
