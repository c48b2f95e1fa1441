/*
 * Fronts licensing, update and message dialogs for a WPF host. The constructor reads an attribute
 * on the entry assembly to choose the RegSys4 backend (advanced features) or the older RegSys
 * backend, and every registration and feature query goes to whichever one was built. Dialogs are
 * parented to a Window or, through the IntPtr constructor, to a native handle; most Show methods
 * pick the dialog overload by testing ownerWindow for null. The video-sites and profiles checks
 * run on BackgroundWorkers whose DoWork stores a result in a field that the completed handler
 * reads to decide whether to show a dialog. updateDays gates the update checks: 0 skips them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Reflection;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.Win32;

using Ralbevel.ApplicationUtils;
using Ralbevel.WebServices;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;

using System.Security.Cryptography;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// The constructor's if/else creates exactly one of assemblyRegSys and assemblyRegSys4; most
    /// members check the model or test the reference for null before using the one they need.
    /// </summary>
    public class SyreFenAssembly
    {
        /// <summary>
        /// The values are distinct powers of two, so buttons combine with OR, e.g. ButtonYes |
        /// ButtonNo = 3.
        /// </summary>
        [Flags]
        public enum EMMessageDialogButtons
        {
            None        = 0,
            ButtonYes   = 1,
            ButtonNo    = 2,
            ButtonOk    = 4,
            ButtonCancel= 8,
            ButtonApply = 16,
        }

        /// <summary>
        /// The values match WPF's MessageBoxImage, and aliases share a number (Error, Hand and Stop
        /// are all 16). Combining flags can land on another image: Error | Question = 48 =
        /// Exclamation.
        /// </summary>
        [Flags]
        public enum EMMessageBoxImage
        {
            None        = 0,
            Error       = 16,
            Hand        = 16,
            Stop        = 16,
            Question    = 32,
            Exclamation = 48,
            Warning     = 48,
            Information = 64,
            Asterisk    = 64
        }

        /// <summary>
        /// Null when the instance is built through the IntPtr constructor; the Show methods test
        /// this field to decide between the Window and handle dialog overloads.
        /// </summary>
        Window ownerWindow = null;

        /// <summary>
        /// Set only by the IntPtr constructor; stays IntPtr.Zero on the Window path.
        /// </summary>
        IntPtr ownerWindowPtr = IntPtr.Zero;

        /// <summary>
        /// Created for every model except EMRegSysModelAdvancedFeatures, and null for that one.
        /// </summary>
        Ralbevel.Registration.RegSys.RegSys assemblyRegSys = null;
        /// <summary>
        /// Created only for EMRegSysModelAdvancedFeatures, and null for the other models.
        /// </summary>
        Ralbevel.Registration.RegSys4.RegSys4 assemblyRegSys4 = null;

        public EMREGSYSMODEL emRegSysModel = EMREGSYSMODEL.EMRegSysModelUnkown;

        BackgroundWorker applicationUpdater = null;
        /// <summary>
        /// Filled by CheckUpdateCompleted from the active backend just before it is parsed.
        /// </summary>
        string updateInfoXML = null;

        BackgroundWorker videositesUpdater = null;
        /// <summary>
        /// Written by videositesUpdater_DoWork on the worker thread and read afterwards by
        /// CheckVideoSitesCompleted; it holds the server version string, not a URL.
        /// </summary>
        string videositesUpdateLink = null;

        BackgroundWorker profilesUpdater = null;
        /// <summary>
        /// Raw FTP listing written by profilesUpdater_DoWork and rewritten in place by
        /// profilesUpdater_RunWorkerCompleted; null means the listing failed.
        /// </summary>
        string profilesUpdateList = null;
        
        /// <summary>
        /// Both day limits are overwritten by the constructor and passed on unchanged to every
        /// dialog.
        /// </summary>
        int maxDemoDays = 2;
        int maxTrialDays = 5;
        /// <summary>
        /// Starts at -1, and only the RegSys path overwrites it. With RegSys4 it therefore stays
        /// -1, and the update checks, which skip only on 0, still run.
        /// </summary>
        int updateDays = -1;

        /// <summary>
        /// Although marked Flags, the values run in sequence (3 equals 1 | 2), so models are
        /// compared with == and never tested bit by bit.
        /// </summary>
        [Flags]
        public enum EMREGSYSMODEL
        {
            EMRegSysModelUnkown                 = 0,
            EMRegSysModelSerialWithDuration     = 1,
            EMRegSysModelFeatureFlags           = 2,
            EMRegSysModelFeatureFlagsEx         = 3,
            EMRegSysModelAdvancedFeatures       = 4
        }

        /// <summary>
        /// Reads the model, builds the matching backend, then wires the three workers. If the
        /// attribute is missing it shows a message and requests shutdown, but the constructor still
        /// runs to the end with EMRegSysModelUnkown, which takes the RegSys branch.
        /// </summary>
        public SyreFenAssembly( Window owner, int demoDays, int trialDays )
        {
            ownerWindow = owner;
            maxDemoDays = demoDays;
            maxTrialDays = trialDays;
            
            // The attribute is looked up on the entry assembly, so the host executable must
            // declare it; declaring it on this library has no effect.
            AssemblyEMRegSysVersionAttribute regSysModelAttribut = (AssemblyEMRegSysVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyEMRegSysVersionAttribute));

            if (regSysModelAttribut != null)
            {
                // Casts the attribute's numeric value into EMREGSYSMODEL; a value outside the
                // listed members still casts, and it selects RegSys because it is not
                // EMRegSysModelAdvancedFeatures.
                this.emRegSysModel = (EMREGSYSMODEL)regSysModelAttribut.EMRegSysVersion;
            }
            else
            {
                MessageBox.Show("Please add AssemblyEMRegSysVersionAttribute to the AssemblyInfo.cs\n\nExample:\n[assembly: AssemblyEMRegSysVersionAttribute( EMREGSYS_VERSION.EMREGSYS_FEATUREFLAGS)]", "Coding Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                assemblyRegSys4 = new Ralbevel.Registration.RegSys4.RegSys4();
            }
            else
            {
                assemblyRegSys = new Ralbevel.Registration.RegSys.RegSys(maxDemoDays, maxTrialDays);

                // When this is 0, CheckUpdateAsync, CheckVideoSitesAsync and CheckProfilesAsync do
                // nothing, and CheckRegistration shows its dialog even for a registered copy.
                updateDays = this.assemblyRegSys.RemainingUpdateDays;
            }
            
            // The workers are created for every model so that the null checks in the Check*Async
            // methods pass.
            this.applicationUpdater = new BackgroundWorker();
            this.applicationUpdater.DoWork              += new DoWorkEventHandler( applicationUpdater_DoWork );
            this.applicationUpdater.RunWorkerCompleted  += new RunWorkerCompletedEventHandler( applicationUpdater_RunWorkerCompleted );
            
            this.videositesUpdater = new BackgroundWorker();
            this.videositesUpdater.DoWork               += new DoWorkEventHandler( videositesUpdater_DoWork );
            this.videositesUpdater.RunWorkerCompleted   += new RunWorkerCompletedEventHandler( videositesUpdater_RunWorkerCompleted );
            
            this.profilesUpdater = new BackgroundWorker();
            this.profilesUpdater.DoWork                 += new DoWorkEventHandler( profilesUpdater_DoWork );
            this.profilesUpdater.RunWorkerCompleted     += new RunWorkerCompletedEventHandler( profilesUpdater_RunWorkerCompleted );
        }

        /// <summary>
        /// The (Window)null cast selects the Window constructor, which does all the setup with
        /// ownerWindow null. The handle is stored afterwards; that order is harmless because the
        /// chained constructor never reads ownerWindowPtr.
        /// </summary>
        public SyreFenAssembly( IntPtr owner, int demoDays, int trialDay )
            : this( (Window)null, demoDays, trialDay )
        {
            this.ownerWindowPtr = owner;
        }

        /// <summary>
        /// Runs on the finalizer thread. For each worker still busy it requests cancellation if the
        /// worker supports it, otherwise disposes it. The constructor leaves
        /// WorkerSupportsCancellation at its default of false, so the Dispose branch is the one
        /// taken.
        /// </summary>
        ~SyreFenAssembly()
        {
            // check and dispose updater
            if (this.applicationUpdater != null && this.applicationUpdater.IsBusy)
            {
                if (applicationUpdater.WorkerSupportsCancellation)
                {
                    applicationUpdater.CancelAsync();
                }
                else
                {
                    applicationUpdater.Dispose();
                }
            }
            
            // check and dispose videosites updater
            if (this.videositesUpdater != null && this.videositesUpdater.IsBusy)
            {
                if (this.videositesUpdater.WorkerSupportsCancellation)
                {
                    this.videositesUpdater.CancelAsync();
                }
                else
                {
                    this.videositesUpdater.Dispose();
                }
            }
            
            // check and dispose profiles updater
            if (this.profilesUpdater != null && this.profilesUpdater.IsBusy)
            {
                if (this.profilesUpdater.WorkerSupportsCancellation)
                {
                    this.profilesUpdater.CancelAsync();
                }
                else
                {
                    this.profilesUpdater.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns false for the other models without touching assemblyRegSys4, which is null for
        /// them.
        /// </summary>
        public bool RegisterFeatureUID( string sFeatureName, string sFeatureUID )
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                return false;
            }

            return assemblyRegSys4.RegisterFeatureUID( sFeatureName, sFeatureUID );
        }

        /// <summary>
        /// This and the next three feature queries return 0 for any model except
        /// EMRegSysModelAdvancedFeatures, so 0 cannot tell "no features" apart from "wrong
        /// backend".
        /// </summary>
        public int GetNamedFeaturesAvailable( string sFeatureName )
        {
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                return assemblyRegSys4.GetNamedFeaturesAvailable( sFeatureName );
            }
            return 0;
        }

        public int GetNamedFeaturesTotal( string sFeatureName )
        {
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                return assemblyRegSys4.GetNamedFeaturesTotal( sFeatureName );
            }
            return 0;
        }

        public int GetFeatureInfo( string sFeature )
        {
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                return assemblyRegSys4.GetFeatureInfo( sFeature );
            }
            return 0;
        }

        public int DecrementFeatureCount( string feature, int count )
        {
            if (emRegSysModel == SyreFenAssembly.EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                return assemblyRegSys4.DecrementFeatureCount( feature, count );
            }
            return 0;
        }

        /// <summary>
        /// Returns true without any UI when already licensed. Otherwise it shows the registration
        /// dialog modally and returns true only if that dialog closes with a true result. For
        /// RegSys4, licensed means AppState FULL; for RegSys it means REGISTERED with
        /// RemainingUpdateDays not 0. Example: a REGISTERED RegSys copy with 0 update days still
        /// gets the dialog, and cancelling it returns false.
        /// </summary>
        public bool CheckRegistration()
        {
            bool registrationOK = false;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                if (assemblyRegSys4.AppState != RegSys4.ApplicationState.FULL)
                {
                    if (ownerWindow == null)
                    {
                        EMRegistrationDialog registrationDialog = new EMRegistrationDialog( ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, true );
                        
                        // ShowDialog returns bool?; both null and false leave registrationOK
                        // false.
                        bool? result = registrationDialog.ShowDialog();
                        if (result == true)
                        {
                            registrationOK = true;
                        }
                    }
                    else
                    {
                        EMRegistrationDialog registrationDialog = new EMRegistrationDialog( ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, true );

                        bool? result = registrationDialog.ShowDialog();
                        if (result == true)
                        {
                            registrationOK = true;
                        }
                    }
                }
                else
                {
                    registrationOK = true;
                }
            }
            else if (this.assemblyRegSys.RegState != Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTERED || this.assemblyRegSys.RemainingUpdateDays == 0)
            {
                // The RegSys branch builds the dialog first and shows it once after choosing the
                // owner, unlike the RegSys4 branch above, which repeats the show in each arm.
                EMRegistrationDialog registrationDialog = null;

                if (ownerWindow == null)
                {
                    registrationDialog = new EMRegistrationDialog( ownerWindowPtr, maxDemoDays, maxTrialDays, emRegSysModel, true );
                }
                else
                {
                    registrationDialog = new EMRegistrationDialog( ownerWindow, maxDemoDays, maxTrialDays, emRegSysModel, true );
                }

                bool? result = registrationDialog.ShowDialog();
                if (result == true)
                {
                    registrationOK = true;
                }
            }
            else
            {
                registrationOK = true;
            }

            return registrationOK;
        }

        /// <summary>
        /// Each notifier calls Init with the current limits and model before its own check, so none
        /// of the three relies on another having been called first.
        /// </summary>
        public void CheckUpgradeNotifier()
        {
            ServiceManager.Instance.Init( maxDemoDays, maxTrialDays, emRegSysModel );
            ServiceManager.Instance.CheckForUpgrade();
        }

        public void CheckServiceNotifier()
        {
            ServiceManager.Instance.Init( maxDemoDays, maxTrialDays, emRegSysModel );
            ServiceManager.Instance.CheckForService();
        }

        public void CheckPluginNotifier()
        {
            ServiceManager.Instance.Init( maxDemoDays, maxTrialDays, emRegSysModel );
            ServiceManager.Instance.CheckForPlugin();
        }
        
        /// <summary>
        /// Skips the check only when updateDays is 0, so -1 from the RegSys4 path still runs it. It
        /// calls CheckUpdateCompleted directly on the caller's thread, so any update dialog blocks
        /// this call until it closes.
        /// </summary>
        public void CheckUpdateAsync()
        {
            if (updateDays != 0)
            {
               CheckUpdateCompleted();
            }
        }

        void applicationUpdater_DoWork( object sender, DoWorkEventArgs e )
        {
        }

        void applicationUpdater_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
        }

        /// <summary>
        /// Compares the server version from the backend's update XML with the local SetupVersion in
        /// install.xml. It shows the update dialog only when the server URL starts with http or ftp
        /// and the server version is newer. A parse failure leaves the affected value null, and a
        /// null value means no dialog.
        /// </summary>
        void CheckUpdateCompleted()
        {
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelAdvancedFeatures)
            {
                updateInfoXML = assemblyRegSys4.GetUpdateInfoXML();
            }
            else
            {
                updateInfoXML = assemblyRegSys.GetUpdateInfoXML();
            }

            string serverVersion = null;
            string updateUrl = null;

            try
            {
                // Expects the root element to have an UpdateInfo child holding Version and Url
                // elements. A null or malformed string throws, and the empty catch leaves
                // serverVersion and updateUrl null.
                var root = XElement.Parse( updateInfoXML );
                var updateInfo = root.XPathSelectElement( "UpdateInfo" );
                if (updateInfo != null)
                {
                    serverVersion = updateInfo.Element( "Version" ) != null ? updateInfo.Element( "Version" ).Value : "";
                    updateUrl = updateInfo.Element( "Url" ).Value != null ? updateInfo.Element( "Url" ).Value : "";
                }
            }
            catch
            {
            }

            //get versions
            string currentVersion = null;
            // BaseDirectory is the application's folder, so install.xml is looked up next to the
            // executable rather than in the working directory.
            string localAppPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string installFilePath = Path.Combine( localAppPath, "install.xml" );

            try
            {
                var installFile = new XmlDocument();
                installFile.Load( installFilePath );

                var installElement = installFile.DocumentElement;
                // Reads the Value attribute of SetupVersion under the InstallData root. A missing
                // file, element or attribute throws, and the catch sets currentVersion to null.
                currentVersion = installElement.SelectSingleNode( "/InstallData/SetupVersion/@Value" ).Value;
            }
            catch
            {
                currentVersion = null;
            }

            //check versions
            bool hasNewVersion = false;
            // Both strings must be non-empty before VersionCheck runs; otherwise hasNewVersion
            // stays false.
            if (!String.IsNullOrEmpty( serverVersion ) && !String.IsNullOrEmpty( currentVersion ))
            {
                hasNewVersion = this.VersionCheck( currentVersion, serverVersion );
            }

            // show update if available
            if (!String.IsNullOrEmpty( updateUrl ) && (updateUrl.StartsWith( "http" ) || updateUrl.StartsWith( "ftp" )))
            {
                if (hasNewVersion)
                {
                    if (ownerWindow == null)
                    {
                        EMUpdateDialog dlg = new EMUpdateDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                        dlg.ShowDialog();
                    }
                    else
                    {
                        EMUpdateDialog dlg = new EMUpdateDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                        dlg.ShowDialog();
                    }
                }

            }

        }


        /// <summary>
        /// Compares major, minor, year and date fields in that order, numerically. Example: current
        /// 2.1.2012.5 against server 2.1.2012.12 ties on the first three fields, then 5 &lt; 12
        /// gives true; equal versions give false.
        /// </summary>
        bool VersionCheck( string sCurrentVersion, string sServerVersion )
        {
            bool newVersionAvailable = false;

            if (sCurrentVersion == null || sServerVersion == null)
            {
                return false;
            }

            int iCurrentMajorVersion, iCurrentMinorVersion, iCurrentYearVersion, iCurrentDateVersion;
            this.ConvertVersionToInt( sCurrentVersion, out iCurrentMajorVersion, out iCurrentMinorVersion, out iCurrentYearVersion, out iCurrentDateVersion );

            int iServerMajorVersion, iServerMinorVersion, iServerYearVersion, iServerDateVersion;
            this.ConvertVersionToInt( sServerVersion, out iServerMajorVersion, out iServerMinorVersion, out iServerYearVersion, out iServerDateVersion );

            if (iCurrentMajorVersion < iServerMajorVersion ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion < iServerMinorVersion) ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion == iServerMinorVersion && iCurrentYearVersion < iServerYearVersion) ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion == iServerMinorVersion && iCurrentYearVersion == iServerYearVersion && iCurrentDateVersion < iServerDateVersion))
            {
                newVersionAvailable = true;
            }

            return newVersionAvailable;
        }

        /// <summary>
        /// Splits on ',' or '.' and rebuilds the current field's text after each character,
        /// reparsing it every time, so "124" yields 1, 12, then 124. Missing fields stay 0 ("2.1"
        /// gives 2,1,0,0) and fields after the fourth are ignored. A non-digit character makes
        /// Convert.ToInt32 throw FormatException, and a field too large for int throws
        /// OverflowException.
        /// </summary>
        void ConvertVersionToInt( string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion )
        {
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;

            int iCount = 1;
            int iDigitCount = 0;
            string sVersionPart = null;

            for (int i = 0; i < sVersion.Length; i++)
            {
                if (sVersion[i] != ',' && sVersion[i] != '.')
                {
                    if (iCount == 1)
                    {
                        sVersionPart += sVersion[i];
                        iMajorVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    else if (iCount == 2)
                    {
                        sVersionPart += sVersion[i];
                        iMinorVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    else if (iCount == 3)
                    {
                        sVersionPart += sVersion[i];
                        iYearVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    else if (iCount == 4)
                    {
                        sVersionPart += sVersion[i];
                        iDateVersion = Convert.ToInt32( sVersionPart, 10 );
                    }

                    iDigitCount++;
                }
                else
                {
                    iCount++;
                    iDigitCount = 0;
                    sVersionPart = null;
                }
            }
        }

        /// <summary>
        /// The IsBusy check matters because RunWorkerAsync throws InvalidOperationException on a
        /// worker that is already running; a second call during a check is silently ignored.
        /// </summary>
        public void CheckVideoSitesAsync()
        {
            if (this.updateDays != 0 && this.videositesUpdater != null && !this.videositesUpdater.IsBusy)
            {
                this.videositesUpdater.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it only sets a field and leaves all UI to the completed
        /// handler.
        /// </summary>
        void videositesUpdater_DoWork( object sender, DoWorkEventArgs e )
        {
            VideoSitesVersion vsv = new VideoSitesVersion();
            bool newVersion = vsv.VersionCheck();
            if (newVersion)
            {
                this.videositesUpdateLink = vsv.sServerVersion;
            }
            else
            {
                this.videositesUpdateLink = null;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context that was current when
        /// RunWorkerAsync was called, so on a WPF dispatcher thread the dialog is created on the UI
        /// thread.
        /// </summary>
        void videositesUpdater_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            if (e.Cancelled)
            {
                return;
            }

            CheckVideoSitesCompleted();
        }

        /// <summary>
        /// A non-null link means VersionCheck found a newer server version. The dialog gets
        /// ownerWindow even when the instance was built from a handle, in which case the owner is
        /// null.
        /// </summary>
        void CheckVideoSitesCompleted()
        {
            if (this.videositesUpdateLink != null)
            {
                EMVideoSitesDialog dlg = new EMVideoSitesDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays );
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Same gating as CheckVideoSitesAsync: skipped when updateDays is 0 and ignored while a
        /// listing is already running.
        /// </summary>
        public void CheckProfilesAsync()
        {
            if (updateDays != 0 && this.profilesUpdater != null && !this.profilesUpdater.IsBusy)
            {
                this.profilesUpdater.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reads URL, user and password through AppHelper from the LocalMachine and CurrentUser
        /// keys, then lists the FTP directory. Any network failure leaves profilesUpdateList null,
        /// and a null list stops the completed handler before it shows anything.
        /// </summary>
        void profilesUpdater_DoWork( object sender, DoWorkEventArgs e )
        {
            string url,user,pw;
            url = AppHelper.Instance.GetRegistryString( "", "ProfileURL", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );
            user = AppHelper.Instance.GetRegistryString( "", "ProfileUSER", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );
            pw = AppHelper.Instance.GetRegistryString( "", "ProfilePW", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );

            string baseURL = url;
            string fileList = null;

            //format url
            string urlString = baseURL;
            while (urlString.EndsWith( "/" ))
            {
                urlString = urlString.Remove( urlString.LastIndexOf( "/" ) );
            }
            

            // The cast requires ProfileURL to use the ftp scheme, because WebRequest.Create
            // returns other request types for other schemes.
            System.Net.FtpWebRequest ftpReq = (System.Net.FtpWebRequest)System.Net.WebRequest.Create( urlString );
            ftpReq.Credentials = new System.Net.NetworkCredential( user, pw );
            // ListDirectory returns bare names, one per line, which the completed handler later
            // splits on CRLF.
            ftpReq.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;
            System.Net.FtpWebResponse response = null;

            try
            {
                //List all files in FTP directory
                using (response = (System.Net.FtpWebResponse)ftpReq.GetResponse())
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader( response.GetResponseStream() ))
                {
                    fileList = streamReader.ReadToEnd();
                }
            }
            catch
            {
                
            }

            // check and assign list
            profilesUpdateList = fileList;
        }

        void profilesUpdater_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // error or empty list
            if (profilesUpdateList != null)
            {
                // An empty listing returns here, so the dialog appears only for a non-empty list.
                if (profilesUpdateList.Length < 1)
                {
                    return;
                }
                
                // remove first container
                if (profilesUpdateList.StartsWith( "\r\n" ))
                {
                    // Removes the leading CRLF so that the split does not produce an entry that is
                    // only the base URL.
                    profilesUpdateList = profilesUpdateList.Remove( 0,2 );
                }

                // remove last container
                 if (profilesUpdateList.EndsWith( "\r\n" ))
                {
                    // LastIndexOf finds the final CRLF, which EndsWith has just confirmed, so only
                    // that trailing pair is removed.
                    profilesUpdateList = profilesUpdateList.Remove( profilesUpdateList.LastIndexOf("\r\n"),2 );
                }

                 string url, user, pw;
                 url = AppHelper.Instance.GetRegistryString( "", "ProfileURL", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );
                 user = AppHelper.Instance.GetRegistryString( "", "ProfileUSER", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );
                 pw = AppHelper.Instance.GetRegistryString( "", "ProfilePW", null, new RegistryKey[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser } );

                 //Decrypt
                 try
                 {
                     // The results are assigned only after all three decrypts succeed. If any one
                     // throws, for example because a stored value is not Base64, all three keep
                     // their raw registry values.
                     string Aurl =   Encryption.DecryptString( url, Encryption.c_sCryptKey );
                     string Auser =  Encryption.DecryptString( user, Encryption.c_sCryptKey );
                     string Apw =    Encryption.DecryptString( pw, Encryption.c_sCryptKey );

                     url = Aurl;
                     user = Auser;
                     pw = Apw;
                 }
                 catch
                 {

                 }


                 if (!url.EndsWith("/"))
                 {
                     url += "/";
                 }
                 
                // The leading pipe turns each line break into a separator followed by the base
                // URL, so every name after the first gets the same prefix as the first.
                string baseURL = "|"+url;

                // add baseurl to profile list
                profilesUpdateList = url + profilesUpdateList;

                // replace container with pipes
                string profilesUpdateList2 = profilesUpdateList.Replace( "\r\n", baseURL );

                
                try
                {
                    String[] profiles = profilesUpdateList2.Split( '|' );
                    
                    ArrayList conts = new ArrayList();
                    for (int i = 0; i < profiles.Length; i++)
                    {
                        // Lowercasing first makes the match case-insensitive, so "A.XML" is kept
                        // as well.
                        if (profiles[i].ToLower().EndsWith( ".xml" ) == true)
                        {
                            conts.Add( profiles[i] );
                        }
                    }

                    String[] profiles2 = (String[])conts.ToArray( typeof( String ) );
                }
                catch
                {
                }
                
                CheckProfilesCompleted();
            }
        }

        /// <summary>
        /// Shows the dialog whenever the list is non-null; it passes ownerWindow directly, which is
        /// null for handle-based instances.
        /// </summary>
        void CheckProfilesCompleted()
        {
            if (this.profilesUpdateList != null)
            {
                EMProfilesDialog dlg = new EMProfilesDialog( ownerWindow, maxDemoDays, maxTrialDays );
                dlg.ShowDialog();
            }
        }
        
        /// <summary>
        /// Unlike CheckRegistration, this shows the dialog unconditionally and ignores its result.
        /// </summary>
        public void ShowRegistrationDialog()
        {
            if (ownerWindow == null)
            {
                EMRegistrationDialog registrationDialog = new EMRegistrationDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel, true );
                registrationDialog.ShowDialog();
            }
            else
            {
                EMRegistrationDialog registrationDialog = new EMRegistrationDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel, true );
                registrationDialog.ShowDialog();
            }
        }

        public void ShowUpdateDialog()
        {
            if (ownerWindow == null)
            {
                EMUpdateDialog dlg = new EMUpdateDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                dlg.ShowDialog();
            }
            else
            {
                EMUpdateDialog dlg = new EMUpdateDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                dlg.ShowDialog();
            }
        }

        public void ShowAboutDialog()
        {
            if (ownerWindow == null)
            {
                EMAboutDialog dlg = new EMAboutDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                dlg.ShowDialog();
            }
            else
            {
                EMAboutDialog dlg = new EMAboutDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Each false flag collapses a panel before the dialog is shown; Collapsed also removes the
        /// panel's layout space, so the dialog closes up around what remains.
        /// </summary>
        public void ShowAboutDialogEx(bool showPortalParser, bool showLicenceKey, bool showLicenceDate)
        {
            if (ownerWindow == null)
            {
                EMAboutDialog dlg = new EMAboutDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                if (showPortalParser == false)
                {
                    dlg.panelParser.Visibility = Visibility.Collapsed;
                }
                if (showLicenceKey == false)
                {
                    dlg.panelSerial.Visibility = Visibility.Collapsed;
                }
                if (showLicenceDate == false)
                {
                    dlg.panelDate.Visibility = Visibility.Collapsed;
                }
                dlg.ShowDialog();
            }
            else
            {
                EMAboutDialog dlg = new EMAboutDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays, this.emRegSysModel );
                if (showPortalParser == false)
                {
                    dlg.panelParser.Visibility = Visibility.Collapsed;
                }
                if (showLicenceKey == false)
                {
                    dlg.panelSerial.Visibility = Visibility.Collapsed;
                }
                if (showLicenceDate == false)
                {
                    dlg.panelDate.Visibility = Visibility.Collapsed;
                }
                dlg.ShowDialog();
            }
        }

        public void ShowVideoSitesDialog()
        {
            if (ownerWindow == null)
            {
                EMVideoSitesDialog dlg = new EMVideoSitesDialog( ownerWindowPtr, this.maxDemoDays, this.maxTrialDays );
                dlg.ShowDialog();
            }
            else
            {
                EMVideoSitesDialog dlg = new EMVideoSitesDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays );
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// The only Show method without a handle fallback: it passes ownerWindow even when that is
        /// null.
        /// </summary>
        public void ShowProfilesDialog()
        {
            EMProfilesDialog dlg = new EMProfilesDialog( ownerWindow, this.maxDemoDays, this.maxTrialDays );
            dlg.ShowDialog();
        }

        /// <summary>
        /// buttonflags may combine several EMMessageDialogButtons values; the image defaults to
        /// Information.
        /// </summary>
        public void ShowMessageDialog(string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage = EMMessageBoxImage.Information)
        {
            if (ownerWindow == null)
            {
                EMMessageDialog messageDialog = new EMMessageDialog( ownerWindowPtr, message, buttonflags, messageBoxImage );
                messageDialog.ShowDialog();
            }
            else
            {
                EMMessageDialog messageDialog = new EMMessageDialog( ownerWindow, message, buttonflags, messageBoxImage );
                messageDialog.ShowDialog();
            }
        }



        /// <summary>
        /// Guards on the backend reference rather than the model; the result is the same, since
        /// assemblyRegSys4 exists only for EMRegSysModelAdvancedFeatures. The int result is widened
        /// to double.
        /// </summary>
        public double GetFeature(string feature)
        {
            if (assemblyRegSys4 == null)
            {
                return 0;
            }

            return assemblyRegSys4.GetFeatureInfo( feature );
        }

        /// <summary>
        /// Call only with EMRegSysModelAdvancedFeatures, because assemblyRegSys4 is null for the
        /// other models.
        /// </summary>
        public string GetLicense()
        {
            return assemblyRegSys4.GetLicenseInfoXML();
        }

        /// <summary>
        /// Returns 0 under RegSys4, where assemblyRegSys is null.
        /// </summary>
        public double GetFeatureFlags()
        {
            if (assemblyRegSys == null)
            {
                return 0;
            }
            return this.assemblyRegSys.FeatureFlags;
        }

        /// <summary>
        /// Under RegSys4 this reports UNREGISTERED whatever the license; GetRegistrationAppState
        /// gives that model's state.
        /// </summary>
        public Ralbevel.Registration.RegSys.RegSys.RegStates GetRegistrationState()
        {
            if (assemblyRegSys == null)
            {
                return RegSys.RegStates.UNREGISTERED;
            }
            
            return this.assemblyRegSys.RegState;
        }

        /// <summary>
        /// Under the RegSys models this reports UNREGISTERED; GetRegistrationState gives their
        /// state.
        /// </summary>
        public Ralbevel.Registration.RegSys4.RegSys4.ApplicationState GetRegistrationAppState()
        {
            if (assemblyRegSys4 == null)
            {
                return RegSys4.ApplicationState.UNREGISTERED;
            }

            return this.assemblyRegSys4.AppState;
        }
    }

    /// <summary>
    /// Downloads a small semicolon-separated text file, takes the version and URL from the line
    /// containing sUpdateIniID, and compares that version with the version of the installed
    /// video-sites assembly. The public fields hold the results after VersionCheck.
    /// </summary>
    public class VideoSitesVersion
    {
        string sUpdateIniUrl = "http://www.vendor.example/software/videosites.ini";
        string sUpdateIniID = "videosites_1";
        
        public bool bNewVersionFound = false;
        public string sServerVersion = null;
        public string sCurrentVersion = null;
        public string sUpdateUrl = null;
        
        public VideoSitesVersion()
        {
        }

        /// <summary>
        /// Uses the same four-field comparison as SyreFenAssembly.VersionCheck. If either version
        /// is unavailable it returns false, and bNewVersionFound is never reset once set on an
        /// instance.
        /// </summary>
        public bool VersionCheck()
        {
            this.sCurrentVersion = this.GetCurrentVersion();
            this.sServerVersion = this.GetServerVersion();

            if (sCurrentVersion == null || sServerVersion == null)
            {
                return false;
            }

            int iCurrentMajorVersion, iCurrentMinorVersion, iCurrentYearVersion, iCurrentDateVersion;
            this.ConvertVersionToInt( sCurrentVersion, out iCurrentMajorVersion, out iCurrentMinorVersion, out iCurrentYearVersion, out iCurrentDateVersion );

            int iServerMajorVersion, iServerMinorVersion, iServerYearVersion, iServerDateVersion;
            this.ConvertVersionToInt( sServerVersion, out iServerMajorVersion, out iServerMinorVersion, out iServerYearVersion, out iServerDateVersion );

            if (iCurrentMajorVersion < iServerMajorVersion ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion < iServerMinorVersion) ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion == iServerMinorVersion && iCurrentYearVersion < iServerYearVersion) ||
                (iCurrentMajorVersion == iServerMajorVersion && iCurrentMinorVersion == iServerMinorVersion && iCurrentYearVersion == iServerYearVersion && iCurrentDateVersion < iServerDateVersion))
            {
                bNewVersionFound = true;
            }

            return this.bNewVersionFound;
        }

        string GetCurrentVersion()
        {
            string sVersion = AppHelper.GetGACVersion( "HDX4VideoSites, Version=1.0.8.124, Culture=neutral, PublicKeyToken=b33f3752cf2ac3e6" ).ToString();
            if (String.IsNullOrEmpty(sVersion))
            {
                sVersion = "1.0.0.0";
            }
            return sVersion;
        }

        string GetServerVersion()
        {
            string sServerVersion = null;


            string sUpdateIni = DownloadUpdateIni();
            // A failed download returns null here, which makes VersionCheck return false.
            if (sUpdateIni == null)
            {
                return null;
            }

            // parse
            using (StringReader reader = new StringReader( sUpdateIni ))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains(sUpdateIniID))
                    {
                        string sWork = line.Remove(0,line.IndexOf(";")+1);
                        sServerVersion = sWork.Remove(sWork.IndexOf(";"));

                        string sWork2 = sWork.Remove(0,sWork.IndexOf(";")+1);
                        sWork2 = sWork2.Remove(sWork2.IndexOf(";"));

                        this.sUpdateUrl = sWork2;
                    }
                }
            }

            // return
            return sServerVersion;
        }

        /// <summary>
        /// Returns null on any download failure; the finally block disposes the WebClient on both
        /// paths.
        /// </summary>
        string DownloadUpdateIni()
        {
            // defaults
            WebClient webClient = new WebClient();
            string sUpdateIni = null;

            // check update ini
            try
            {
                sUpdateIni = webClient.DownloadString( this.sUpdateIniUrl );
            }
            catch
            {
                sUpdateIni = null;
            }
            finally
            {
                webClient.Dispose();
            }

            // return
            return sUpdateIni;
        }

        /// <summary>
        /// Parses the same way as SyreFenAssembly.ConvertVersionToInt. The separate ifs act like
        /// else-if, because iCount holds a single value for each character.
        /// </summary>
        void ConvertVersionToInt( string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion )
        {
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;

            int iCount = 1;
            int iDigitCount = 0;
            string sVersionPart = null;

            for (int i = 0; i < sVersion.Length; i++)
            {
                if (sVersion[i] != ',' && sVersion[i] != '.')
                {
                    if (iCount == 1)
                    {
                        sVersionPart += sVersion[i];
                        iMajorVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    if (iCount == 2)
                    {
                        sVersionPart += sVersion[i];
                        iMinorVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    if (iCount == 3)
                    {
                        sVersionPart += sVersion[i];
                        iYearVersion = Convert.ToInt32( sVersionPart, 10 );
                    }
                    if (iCount == 4)
                    {
                        sVersionPart += sVersion[i];
                        iDateVersion = Convert.ToInt32( sVersionPart, 10 );
                    }

                    iDigitCount++;
                }
                else
                {
                    iCount++;
                    iDigitCount = 0;
                    sVersionPart = null;
                }
            }
        }
    }

    public class ProfilesUpdater
    {
        public ProfilesUpdater()
        {
        }
    }
}
