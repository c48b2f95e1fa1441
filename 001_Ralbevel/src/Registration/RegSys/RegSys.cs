/*
 * Wraps a licensed COM registration component. The constructor obtains the component's class
 * factory, builds a runtime license key and creates an IEMRegSys7 instance. Most members then
 * forward to that instance, passing the product ID read from the entry assembly's description
 * attribute. Numeric results carry a stamp of today's day, month and year, and the code reads a
 * state or key kind from them only when that stamp matches the local clock. regState is written by
 * getProductState and read by IsLocked, and several XML getters return a generated E_FAIL document
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using System.Xml.XPath;

using EMRegSysLib;

using Ralbevel.ApplicationUtils;
using Ralbevel.Exceptions;

namespace Ralbevel.Registration.RegSys
{
    //-------------------------------------------------
    //Local Types
    public class RegSys : Ralbevel.ClassFactory2.ComObject, IDisposable
    {
        /// <summary>
        /// Empty hook that derived classes can override; Dispose calls it with true.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// getProductState maps the component's evaluation digit onto these states, and IsLocked
        /// treats REGISTERED, FREEDEMO and REGISTEREDDEMO as unlocked.
        /// </summary>
        public enum RegStates { REGISTERED, REGISTEREDDEMO, FREEDEMO, FREEDEMO_EXPIRED, REGISTEREDDEMO_EXPIRED, UNREGISTERED };

        public enum KeyType { DEMOKEY, FULLKEY, INVALID, ALREADYDEMO, PLUGINKEY, UNKOWN_BECAUSE_OFFLINE };

        /// <summary>
        /// These members are cast directly to the component's ERequestType, so their order fixes
        /// the request codes 0, 1 and 2; reordering them changes what is requested.
        /// </summary>
        public enum NotifierType { SERVICE, UPGRADE, PLUGIN };

        //Member Var
        private EMRegSysLib.IEMRegSys7 _RegSys;
        /// <summary>
        /// Starts at REGISTERED, the enum's first member, until a getProductState call overwrites
        /// it.
        /// </summary>
        private RegSys.RegStates regState;
        /// <summary>
        /// Passed by reference to every component call.
        /// </summary>
        private string _ProductID;
        /// <summary>
        /// Defaults that the constructor replaces; both limits are passed to the component on state
        /// and demo-day queries.
        /// </summary>
        private int MAX_FREEDEMODAYS = 3;
        private int MAX_REGISTEREDDEMODAYS = 7;
        private int iMAX_TRIALDAYS = 14;   // 2 weeks

        //-------------------------------------------------
        //Properties

        //-------------------------------------------------
        public int RemainingUpdateDays { get { return getRemainigUpdateDays(); } }

        //-------------------------------------------------
        public int MaxFreeDemoDays { get { return MAX_FREEDEMODAYS; } }

        //-------------------------------------------------
        public int MaxRegisteredDemoDays { get { return MAX_REGISTEREDDEMODAYS; } }

        //-------------------------------------------------
        public RegSys.RegStates RegState { get { return getProductState(); } }

        //-------------------------------------------------
        public int OverallDemoDays { get { return getMaxRemainigDemoDays(); } }

        //-------------------------------------------------
        public int RemainingDemoDays { get { return getRemainigDemoDays(); } }

        //-------------------------------------------------
        public string UpdateUrl { get { return getUpdateUrl(); } }

        //-------------------------------------------------
        public UpdateInfo GetUpdateInfo { get { return getUpdateInfo(); } }

        //-------------------------------------------------
        public string ServiceNotifierUrl { get { return getServiceNotifier(); } }

        //-------------------------------------------------
        public string UpgradeNotifierUrl { get { return getUpgradeNotifier(); } }

        //-------------------------------------------------
        public string PluginNotifierUrl { get { return getPluginNotifier(); } }

        //-------------------------------------------------
        public double FeatureFlags { get { return getFeatureFlags(); } }

        //-------------------------------------------------
        public bool IsLocked
        {
            // Reads the cached regState without querying the component, so the result reflects the
            // last RegState read or the constructor's check. FREEDEMO_EXPIRED,
            // REGISTEREDDEMO_EXPIRED and UNREGISTERED count as locked.
            get
            {
                if ( regState == RegSys.RegStates.REGISTERED ||
                    regState == RegSys.RegStates.FREEDEMO ||
                    regState == RegSys.RegStates.REGISTEREDDEMO )
                {
                    return false;
                }

                return true;
            }
        }

        //-------------------------------------------------
        public string GetUpdateInfoXML() { return getUpdateInfoXML(); }

        //-------------------------------------------------
        public string GetNewsXML() { return getNewsXML(); }

        // ------------------------------------------------------------------
        public ICollectionView News
        {
            // Each read queries the component again for fresh news XML.
            get
            {
                //Create collection view from news XML data
                string sNews = getNewsXML();
                XElement xNews = XElement.Parse( sNews );
                // The Text elements under the root's News child become the items of a default
                // collection view.
                IEnumerable<XElement> newsItems = xNews.XPathSelectElement( "News" ).Elements( "Text" );
                return CollectionViewSource.GetDefaultView( newsItems );
            }
        }

        //-------------------------------------------------
        /// <summary>
        /// EMRegSys OCX
        /// </summary>
        public RegSys( int nFreeDemoDays, int nRegisteredDemoDays )
        {
            // The limits are stored before the component is created because the constructor's
            // first state query already passes them.
            MAX_FREEDEMODAYS = nFreeDemoDays;
            MAX_REGISTEREDDEMODAYS = nRegisteredDemoDays;

            // Get product ID
            var pid = ( AssemblyDescriptionAttribute )Attribute.GetCustomAttribute( Assembly.GetEntryAssembly(), typeof( AssemblyDescriptionAttribute ) );
            // The entry assembly must carry an AssemblyDescription attribute, and its text becomes
            // the product ID for every component call.
            string sDescription = pid.Description;
            _ProductID = sDescription;

            try
            {
                // The factory is requested as IClassFactory2 so that a license key can be passed
                // to CreateInstanceLic. If the cast fails, the next call throws and the catch
                // blocks turn that into MissingComponentException.
                ClassFactory2.ComObject.IClassFactory2 regsysClassFactory = ClassFactory2.ComObject.CoGetClassObject( typeof( CoEMRegSysClass ).GUID,
                    ClassFactory2.ComObject.CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof( ClassFactory2.ComObject.IClassFactory2 ).GUID ) as ClassFactory2.ComObject.IClassFactory2;

                // Request license key
                string sLicenseKey = regsysClassFactory.RequestLicKey( 0 );

                // Create/pass license object
                string szLic = "{00000000-0000-0000-0000-000000000000}_LICENSE_KEY_PLACEHOLDER_";

                // To generate a runtime license key using the above license key
                // combine the two keys together, with one character of the local key followed by one character of the license key
                // i.e. {LocalKey[0]}{LicenseKey[0]}{LocalKey[1]}{LicenseKey[1]}...

                long licSize = szLic.Length;
                // With a local key "ABC" and a license key "xy", the loop yields "AxByCx". The
                // license index wraps to 0 whenever it reaches keySize, so the result is always
                // twice the local key's length.
                long keySize = sLicenseKey.Length;

                string sNewLicKey = "";
                long iiKey = 0;

                for ( int ii = 0; ii < licSize; ii++ )
                {
                    sNewLicKey = sNewLicKey + szLic.Substring( ii, 1 );
                    // An empty license key makes the Substring below throw, which ends in
                    // MissingComponentException.
                    if ( iiKey >= keySize )
                        iiKey = 0;
                    sNewLicKey = sNewLicKey + sLicenseKey.Substring( ( int )iiKey, 1 );
                    iiKey++;
                }

                // The combined key is handed to the factory, and the state query runs only when an
                // instance came back.
                this._RegSys = ( IEMRegSys7 )regsysClassFactory.CreateInstanceLic( null, null, typeof( IEMRegSys7 ).GUID, sNewLicKey );
                if ( null != _RegSys )
                {
                    getProductState();
                }
            }
            catch ( COMException e )
            {
                // Both catch blocks log to the application tracer and the trace listeners and
                // rethrow as MissingComponentException for EMRegSys.dll, so callers see one
                // failure type whatever step failed.
                AppHelper.Instance.Tracer.TraceEvent( TraceEventType.Critical, 0, e.Message );
                Trace.WriteLine( e.Message );
                throw new MissingComponentException( "EMRegSys.dll", ActionType.OfferRepairAndOrUpdateFromBugreport );
            }
            catch ( Exception e )
            {
                AppHelper.Instance.Tracer.TraceEvent( TraceEventType.Critical, 0, e.Message );
                Trace.WriteLine( e.Message );
                throw new MissingComponentException( "EMRegSys.dll", ActionType.OfferRepairAndOrUpdateFromBugreport );
            }
        }

        /// <summary>
        /// get state of aktual product evaluation mode)
        /// </summary>
        /// <returns></returns>
        private RegSys.RegStates getProductState()
        {
            // Captured before the component call; the stamp check compares against this single
            // value.
            DateTime currentDateTime = DateTime.Now;

            // This stays the result whenever the stamp does not match today, so an unmatched
            // result locks the product.
            regState = RegSys.RegStates.FREEDEMO_EXPIRED;
            // The integer part mod 100 must equal today's day and (int)(x/1000) mod 100 the month.
            // The first four fractional digits minus 456 must equal the year.
            double iCookiePrint = ( double )_RegSys.GetProductStateEx( ref _ProductID, MAX_FREEDEMODAYS, MAX_REGISTEREDDEMODAYS );

            // Test time stamp
            if
            ( /*day*/ ( (     ( int )( iCookiePrint ) % 100 ) == currentDateTime.Day &&
                        /*month*/ ( ( int )( iCookiePrint / 1000 ) % 100 ) == currentDateTime.Month &&
                        /*year*/  ( ( ( int )( iCookiePrint % 1 * 10000 ) % 10000 ) - 456 ) == currentDateTime.Year )

            )
            {
                // The hundreds digit of the integer part selects the state; in 10305 it is 3,
                // giving REGISTEREDDEMO. 4 or more gives REGISTERED, 2 REGISTEREDDEMO_EXPIRED and
                // 1 FREEDEMO. 0 gives FREEDEMO_EXPIRED unless neither day limit is above zero,
                // which gives UNREGISTERED.
                int iEvalKind = ( int )( iCookiePrint / 100 ) % 10;
                if ( iEvalKind >= 4 )
                    regState = RegSys.RegStates.REGISTERED;
                else
                    if ( iEvalKind >= 3 )
                        regState = RegSys.RegStates.REGISTEREDDEMO;
                    else
                        if ( iEvalKind >= 2 )
                            regState = RegSys.RegStates.REGISTEREDDEMO_EXPIRED;
                        else
                            if ( iEvalKind >= 1 )
                                regState = RegSys.RegStates.FREEDEMO;
                            else
                                if ( MAX_FREEDEMODAYS > 0 || MAX_REGISTEREDDEMODAYS > 0 )
                                    regState = RegSys.RegStates.FREEDEMO_EXPIRED;
                                else
                                    regState = RegSys.RegStates.UNREGISTERED;
            }

            return regState;
        }

        //-------------------------------------------------
        /// <summary>
        /// get remaining update days
        /// </summary>
        /// <returns></returns>
        private int getRemainigUpdateDays()
        {
            int remain = 0;
            DateTime currentDateTime = DateTime.Now;

            // Only a REGISTERED product asks the component, and every other state returns -1.
            // Reading RegState here queries the component again and refreshes regState.
            if ( this.RegState == RegSys.RegStates.REGISTERED )
            {
                double nResult = _RegSys.GetRemainingUpdateDays( ref _ProductID );
                // The part above the thousands must equal month times day, and the lower three
                // digits are the days. With month 4 and day 3, 12045 passes because 12 equals 4*3
                // and yields 45; a mismatch yields 0.
                if ( ( int )( nResult / 1000 ) == ( currentDateTime.Month * currentDateTime.Day ) )
                    // OK
                    remain = ( int )( nResult % 1000 );
                else
                    // ERROR
                    remain = 0;

                return remain;
            }

            return -1;
        }

        //-------------------------------------------------
        private int getMaxRemainigDemoDays()
        {
            // The component's count is returned as is with no stamp test; this call passes only
            // the free demo limit.
            int remain = _RegSys.GetMaxDemoDays( ref _ProductID, MAX_FREEDEMODAYS );
            return remain;
        }

        //-------------------------------------------------
        private int getRemainigDemoDays()
        {
            // Passes both limits and returns the component's count with no stamp test.
            int remain = _RegSys.GetProductRemainigDemoDays( ref _ProductID, MAX_FREEDEMODAYS, MAX_REGISTEREDDEMODAYS ); ;
            return remain;
        }

        //-------------------------------------------------
        /// <summary>
        /// register serial
        /// </summary>
        /// <param name="sSerial"></param>
        /// <returns>type of the registered key</returns>
        public RegSys.KeyType registerSerial( string sSerial )
        {
            // A serial that is not exactly 34 characters is rejected as INVALID without contacting
            // the component; a null serial throws here.
            if ( sSerial.Length != 34 )
                return RegSys.KeyType.INVALID;

            //check serial
            double result = _RegSys.RegisterProduct( ref sSerial, ref _ProductID );

            // This exact value is checked before the stamp test, so it is reported as offline
            // rather than falling through to INVALID.
            if ( result == 45657.798365 ) // OFFLINE
                return KeyType.UNKOWN_BECAUSE_OFFLINE;

            // The stamp test matches getProductState's; only a result stamped with today's date is
            // read for a key kind.
            DateTime currentDateTime = DateTime.Now;

            // Test time stamp
            if (
                 /*day*/ ( (     ( int )( result ) % 100 ) == currentDateTime.Day &&
                            /*month*/ ( ( int )( result / 1000 ) % 100 ) == currentDateTime.Month &&
                            /*year*/  ( ( ( int )( result % 1 * 10000 ) % 10000 ) - 456 ) == currentDateTime.Year )
                )
            {
                // Hundreds digit 5 means FULLKEY, 7 PLUGINKEY, 3 ALREADYDEMO and 1 DEMOKEY; any
                // other digit, such as 4, is INVALID.
                if ( ( int )( result / 100 ) % 10 == 5 )
                {
                    return RegSys.KeyType.FULLKEY;
                }
                else
                    if ( ( int )( result / 100 ) % 10 == 7 )
                    {
                        return RegSys.KeyType.PLUGINKEY;
                    }
                    else
                        if ( ( int )( result / 100 ) % 10 == 3 )
                        {
                            return RegSys.KeyType.ALREADYDEMO;
                        }
                        else
                            if ( ( int )( result / 100 ) % 10 == 1 )
                            {
                                return RegSys.KeyType.DEMOKEY;
                            }
                            else
                            {
                                // no key given or key is malformed
                                return RegSys.KeyType.INVALID;
                            }
            }
            else
            {
                // no key given or key is malformed
                return RegSys.KeyType.INVALID;
            }
        }

        //-------------------------------------------------
        /// <summary>
        /// get update URL if available
        /// </summary>
        /// <returns></returns>
        private string getUpdateUrl()
        {
            // Any exception is traced and the literal "no" is returned, so callers must treat "no"
            // as the absence of an update URL.
            try
            {
                string result = _RegSys.GetUpdateURL( ref _ProductID );
                return result;
            }
            catch ( Exception innerException )
            {
                System.Diagnostics.Trace.WriteLine( innerException.Message );
            }

            return "no";
        }

        // ------------------------------------------------------------------
        //get service notifier
        private string getServiceNotifier()
        {
            // Each notifier getter casts its NotifierType to the component's request type and
            // returns the string unchanged; none of them catches exceptions.
            string szResult = _RegSys.RequestService( ref _ProductID, ( EMRegSysLib.ERequestType )( RegSys.NotifierType.SERVICE ) );
            return szResult;
        }

        // ------------------------------------------------------------------
        //get upgrade notifier
        private string getUpgradeNotifier()
        {
            string szResult = _RegSys.RequestService( ref _ProductID, ( EMRegSysLib.ERequestType )( RegSys.NotifierType.UPGRADE ) );
            return szResult;
        }

        // ------------------------------------------------------------------
        //get plugin notifier
        private string getPluginNotifier()
        {
            string szResult = _RegSys.RequestService( ref _ProductID, ( EMRegSysLib.ERequestType )( RegSys.NotifierType.PLUGIN ) );
            return szResult;
        }

        // ------------------------------------------------------------------
        //Get feature flags
        private double getFeatureFlags()
        {
            // Returned as the component's double without any stamp check.
            double flags = _RegSys.GetFeatureFlags( ref _ProductID );
            return flags;
        }

        // ------------------------------------------------------------------
        //Get Update Information XML
        private string getUpdateInfoXML()
        {
            // The X-code and setup ID are passed as empty strings by reference.
            try
            {
                //X-Code Resource
                string xcode = string.Empty;

                //SetupID
                string setupID = string.Empty;

                //Returns the update information XML
                string sResult = _RegSys.GetUpdateInfoXML( ref xcode, ref setupID );
                return sResult;
            }
            catch ( Exception problem )
            {
                // On failure a message box shows the thread ID and full exception text. The method
                // then returns a generated document whose Result is E_FAIL and whose created
                // attribute is the local time in sortable format.
                System.Windows.Forms.MessageBox.Show( Thread.CurrentThread.ManagedThreadId + "\n\n" + problem.ToString() );
            }

            //Fallback on problem
            return string.Format( "<root created=\"{0}\" version=\"1.0\"><Result>E_FAIL</Result></root>",
                                            string.Format( "{0:s}", DateTime.Now ) );
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Get Update Information
        /// </summary>
        /// <returns></returns>
        private UpdateInfo getUpdateInfo()
        {
            // Produces three shapes. When the root has an UpdateInfo child, it returns a populated
            // instance, and missing children become empty strings. When that child is absent, as
            // in the E_FAIL fallback, it returns a default instance, and when parsing throws it
            // returns null.
            try
            {
                //Get the raw XML string
                string updateinfosource = getUpdateInfoXML();

                //Parse the XML string
                XElement xUpdateInfo = XElement.Parse( updateinfosource );

                //Try to request toplevel element from document 
                XElement xroot = xUpdateInfo.XPathSelectElement( "UpdateInfo" );

                // xroot is not null
                if ( xroot != null )
                    //Parse the XML and return update information instance
                    return new UpdateInfo(
                        xroot.Element( "Version" ) != null ? xroot.Element( "Version" ).Value : "",
                        xroot.Element( "Url" ) != null ? xroot.Element( "Url" ).Value : "",
                        xroot.Element( "ChangeLogUrl" ) != null ? xroot.Element( "ChangeLogUrl" ).Value : "",
                        xroot.Element( "UpgradeCode" ) != null ? xroot.Element( "UpgradeCode" ).Value : "" );

                //xroot is null, return empty update information
                return new UpdateInfo();
            }
            catch ( Exception problem )
            {
                System.Diagnostics.Trace.WriteLine( problem.Message );
            }

            return null; //return null on problem
        }

        // ------------------------------------------------------------------
        /// Get News from EMRegSys
        /// <summary>
        /// Get News from EMRegSys
        /// </summary>
        /// <returns></returns>
        private string getNewsXML()
        {
            //Set up Culture Info string
            string cultureInfoLCID = Thread.CurrentThread.CurrentUICulture.LCID.ToString();
            // The component receives the UI culture's LCID as a decimal string and a text count of
            // 3.
            try
            {
                //String query all news this month with maxTextCount that are not yet sent 
                string result = _RegSys.GetNewsXML( ref _ProductID, ref cultureInfoLCID, 3 );
                return result;
            }
            catch ( Exception problem )
            {
                // Failures behave as in getUpdateInfoXML: a message box, then the E_FAIL fallback
                // document.
                System.Windows.Forms.MessageBox.Show( Thread.CurrentThread.ManagedThreadId + "\n\n" + problem.ToString() );
            }

            //Fallback on problem
            return string.Format( "<root created=\"{0}\" version=\"1.0\"><Result>E_FAIL</Result></root>",
                                            string.Format( "{0:s}", DateTime.Now ) );
        }
    }
}
