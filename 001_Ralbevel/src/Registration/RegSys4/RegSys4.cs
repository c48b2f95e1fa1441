/*
 * Wraps a licensed COM registration component. The constructor gets the component's class factory,
 * builds a runtime license string from the factory's key, creates the one instance kept in
 * _RegSys, and caches the application state. Most numeric calls return a double that carries parts
 * of today's date next to the payload. The payload is used only when those parts match today;
 * otherwise a default is returned. Failures mostly become RegSys4Exception, the two feed methods
 * return a fixed E_FAIL document instead, and the string-taking overloads read license XML through
 * RegSys4XMLParser without touching the component.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ralbevel.ClassFactory2;
using EMRegSys4Lib;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Ralbevel.ApplicationUtils;
using Ralbevel.Exceptions;

namespace Ralbevel.Registration.RegSys4
{
    public class RegSys4 : ComObject,IDisposable
    {
        /// <summary>
        /// Members are numbered from 0 in order. GetApplicationState casts a single decimal digit
        /// into this enum, so that path can only yield UNREGISTERED (0) through FULL (9).
        /// </summary>
        public enum ApplicationState : int
        {
            UNREGISTERED = 0,
            FREE_DEMO,
            FREE_DEMO_EXPIRED,
            REGISTERD_DEMO,
            REGISTERD_DEMO_EXPIRED,
            FREE_TRIAL,
            FREE_TRIAL_EXPIRED,
            REGISTERED_TRIAL,
            REGISTERED_TRIAL_EXPIRED,
            FULL,
            FULL_EXPIRED,
            PURE_FEATURE,
            PURE_FEATURE_EXPIRED
        };

        /// <summary>
        /// ServiceManager passes these values as the BackgroundWorker argument and casts them back
        /// to choose which RequestService call to make.
        /// </summary>
        public enum NotifierType : int
        {
            SERVICE = 0,
            UPGRADE,
            PLUGIN
        }

        /// <summary>
        /// Set only in the constructor; every component call below goes through this instance.
        /// </summary>
        private IEMRegSys _RegSys;
        /// <summary>
        /// Cached by the constructor and refreshed after RegisterSerial. It stays at UNREGISTERED
        /// (0) if the constructor's state read throws.
        /// </summary>
        public RegSys4.ApplicationState AppState;

        /// <summary>
        /// Only suppresses finalization; no other cleanup happens here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public RegSys4()
        {
            try
            {
                // Asks for the component's class object in-process as IClassFactory2. The `as`
                // cast yields null if that interface is absent, and the next call then throws into
                // the general catch below.
                IClassFactory2 factory = CoGetClassObject(typeof(EMRegSysClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;

                string lic = factory.RequestLicKey(0);
                string pat = "LICENSE_PATTERN_PLACEHOLDER";
                int patL = pat.Length;
                int licL = lic.Length;
                string cR = "";
                int l = 0;

                // Interleaves the two strings: each pattern character is followed by the next key
                // character, and the key index wraps to 0 at its end. With pattern "abc" and key
                // "XY" the result is "aXbYcX", always twice the pattern length. An empty key makes
                // Substring throw, which ends in MissingComponentException.
                for (int i = 0; i < patL; i++)
                {
                    cR = cR + pat.Substring(i, 1);
                    if (l >= licL) l = 0;
                    cR = cR + lic.Substring(l, 1);
                    l++;
                }

                // The interleaved string is the license passed to CreateInstanceLic; a failed
                // creation or cast is reported as a missing component below.
                _RegSys = (IEMRegSys)factory.CreateInstanceLic(null, null, typeof(IEMRegSys).GUID, cR); 
                if(null != _RegSys)
                {
                    try
                    {
                        // A failure to read the state is swallowed, so construction still succeeds
                        // with AppState left at UNREGISTERED.
                        AppState = GetApplicationState();
                    }
                    catch (Exception) 
                    {
                    }
                }
            }
            catch (COMException e)
            {
                // COM and other failures are handled alike: logged to the app tracer and to Trace,
                // then rethrown as MissingComponentException naming EMRegSys.dll.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, e.Message);
                Trace.WriteLine(e.Message);
                throw new MissingComponentException("EMRegSys.dll", ActionType.OfferRepairAndOrUpdateFromBugreport);
            }
            catch (Exception e)
            {
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, e.Message);
                Trace.WriteLine(e.Message);
                throw new MissingComponentException("EMRegSys.dll", ActionType.OfferRepairAndOrUpdateFromBugreport);
            }
        }

        /// <summary>
        /// Any exception from the component is swallowed and replaced by a fallback document.
        /// </summary>
        public string GetUpdateInfoXML()
        {
            try
            {
                string res = _RegSys.GetUpdateInfoXML();
                return (res);
            }
            catch (COMException) { }
            catch (Exception) { }
            // The fallback has Result E_FAIL and a created attribute in the sortable "s" format
            // (yyyy-MM-ddTHH:mm:ss, local time).
            return (string.Format("<root created=\"{0}\" version=\"1.0\"><Result>E_FAIL</Result></root>", string.Format("{0:s}", DateTime.Now)));
        }

        public string GetNewsXML()
        {
            // The UI culture's LCID is sent as a decimal string by ref, with 3 as the second
            // argument, and the same E_FAIL fallback is used on error.
            string sLocale = Thread.CurrentThread.CurrentUICulture.LCID.ToString();
            try
            {
                string res = _RegSys.GetNewsXML(ref sLocale, 3);
                return (res);
            }
            catch (COMException) { }
            catch (Exception) { }
            return (string.Format("<root created=\"{0}\" version=\"1.0\"><Result>E_FAIL</Result></root>", string.Format("{0:s}", DateTime.Now)));
        }

        /// <summary>
        /// Returns whatever string the component gives; ServiceManager opens it only if it starts
        /// with "http" or "ftp". Errors are rebuilt from their message by
        /// RegSys4Exception.GetRegSys4Error.
        /// </summary>
        public string GetServiceNotifier()
        {
            try
            {
                string serviceUrl = _RegSys.RequestService(ERequestType.SERVICE);
                return serviceUrl;
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
        }

        /// <summary>
        /// Same pattern as GetServiceNotifier, with the UPGRADE request type.
        /// </summary>
        public string GetUpgradeNotifier()
        {
            try
            {
                string upgradeUrl = _RegSys.RequestService(ERequestType.UPGRADE);
                return upgradeUrl;
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
        }

        /// <summary>
        /// Same pattern as GetServiceNotifier, with the PLUGIN request type.
        /// </summary>
        public string GetPluginNotifier()
        {
            try
            {
                string pluginUrl = _RegSys.RequestService(ERequestType.PLUGIN);
                return pluginUrl;
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
        }

        /// <summary>
        /// The raw XML returned here is what the string-taking overloads at the end of the class
        /// parse.
        /// </summary>
        public string GetLicenseInfoXML()
        {
            string xml = string.Empty;
            try
            {
                xml = _RegSys.GetLicenseInfoXML();
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            return xml;
        }

        public string GetBuildVersion()
        {
            string version = string.Empty;
            try
            {
                version = _RegSys.GetBuildVersion();
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            return version;
        }

        /// <summary>
        /// Requests ALLOWED_COUNT for the feature and returns it only if the date check passes,
        /// otherwise 0. Digits from the right: units and tens hold today's day, hundreds and
        /// thousands hold the count, and 10^5 to 10^6 hold the month. For example, 301207 gives day
        /// 7, count 12 and month 3; the 10^4 digit is ignored. The fraction times 10000, minus 456,
        /// must equal the current year.
        /// </summary>
        public int GetFeatureInfo(string sFeature)
        {
            double dFeatInfo = 0.0;
            int iCount = 0;

            try
            {
                string sInfo = "ALLOWED_COUNT";
                dFeatInfo = _RegSys.GetFeatureInfo(ref sFeature, ref sInfo);
                DateTime now = DateTime.Now;

                // MyNum Mod  100 == Day
                // (MyNum / 100000) Mod 100 == Month
                // ((MyNum  Mod  1) * 10000) Mod 10000 - 456 == Year

                if (((int)dFeatInfo % 100 == now.Day) &&
                    ((int)(dFeatInfo / 100000) % 100 == now.Month) &&
                    ((int)((dFeatInfo % 1) * 10000) % 10000 - 456 == now.Year))
                {
                    // Takes the hundreds and thousands digits: 301207 / 100 = 3012, and 3012 % 100
                    // = 12.
                    iCount = (int)(dFeatInfo / 100) % 100;
                }
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }


            return iCount;
        }

        /// <summary>
        /// Returns UNREGISTERED unless the day, month and year check passes. Here the month sits at
        /// 10^3 (value / 1000), and the state is the single hundreds digit. For example, 3507 gives
        /// day 7, state 5 (FREE_TRIAL) and month 3. The year is checked from the fraction as in
        /// GetFeatureInfo.
        /// </summary>
        public ApplicationState GetApplicationState()
        {
            DateTime now = DateTime.Now;
            ApplicationState state = ApplicationState.UNREGISTERED;
            double appState = 0;

            try
            {
                appState = _RegSys.GetApplicationState();

                if (((int)appState % 100 == now.Day) &&
                    ((int)((appState / 1000) % 100) == now.Month) &&
                    ((int)(((appState % 1) * 10000) % 10000) - 456 == now.Year))
                {
                    int eState = ((int)(appState / 100)) % 10;
                    state = (ApplicationState)eState;
                }
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            return state;
        }

        /// <summary>
        /// The component fills regResult through the out parameter. AppState is re-read afterwards
        /// so the cached state reflects the new serial; if that re-read throws, the result is lost
        /// to a RegSys4Exception.
        /// </summary>
        public string RegisterSerial(string sSerial)
        {
            string regResult = string.Empty;

            try
            {
                _RegSys.RegisterSerial(ref sSerial, out regResult);
                this.AppState = GetApplicationState();
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            return regResult;
        }

        public bool RegisterFeatureUID(string sFeatureName, string sFeatureUID)
        {
            double dRegSuc = 0.0;

            try
            {
                dRegSuc = _RegSys.RegisterFeatureUID(ref sFeatureName, ref sFeatureUID);
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            // Only an integer part of exactly 1 counts as success; any other value, including 2 or
            // 0.9, gives false.
            if ((int)dRegSuc == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetNamedFeaturesAvailable(string sFeatureName)
        {
            double iNms = 0.0;

            try
            {
                iNms = _RegSys.GetNamedFeaturesAvailable(ref sFeatureName);
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            // The component's double is truncated toward zero, so 4.9 returns 4.
            return (int)iNms;
        }

        public int GetNamedFeaturesTotal(string sFeatureName)
        {
            double iNmt = 0.0;
            try
            {
                iNmt = _RegSys.GetNamedFeaturesTotal(ref sFeatureName);
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            // Truncated toward zero like GetNamedFeaturesAvailable.
            return (int)iNmt;
        }

        /// <summary>
        /// Uses the same layout and date check as GetApplicationState and returns the hundreds
        /// digit (0–9). It returns 0 when the check fails, the same value as a real digit 0.
        /// </summary>
        public int DecrementFeatureCount(string feature, int count)
        {
            DateTime now = DateTime.Now;

            double dFeatureCount = 0.0;
            try
            {
                dFeatureCount = _RegSys.DecrementFeatureCount(ref feature, count);

                if (((int)dFeatureCount % 100 == now.Day) &&
                    ((int)(dFeatureCount / 1000) % 100 == now.Month) &&
                    ((int)((dFeatureCount % 1) * 10000) % 10000 - 456 == now.Year))
                {
                    int decrementState = ((int)(dFeatureCount / 100)) % 10;
                    return decrementState;
                }
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Same decoding as DecrementFeatureCount, applied to the component's run counter.
        /// </summary>
        public int DecrementFeatureRuns(string feature, int count)
        {
            DateTime now = DateTime.Now;

            double dFeatureCount = 0.0;
            try
            {
                dFeatureCount = _RegSys.DecrementFeatureRuns(ref feature, count);

                if (((int)dFeatureCount % 100 == now.Day) &&
                    ((int)(dFeatureCount / 1000) % 100 == now.Month) &&
                    ((int)((dFeatureCount % 1) * 10000) % 10000 - 456 == now.Year))
                {
                    int decrementState = ((int)(dFeatureCount / 100)) % 10;
                    return decrementState;
                }
            }
            catch (COMException e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }
            catch (Exception e)
            {
                throw RegSys4Exception.GetRegSys4Error(e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Not wrapped in try, so component errors reach the caller unchanged. Digits from the
        /// right: today's day, then the license month, the license day, today's month, and a
        /// two-digit year added to 2000. Only today's day and month are checked. An impossible
        /// month or day makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime? GetLicenseStartDate()
        {
            DateTime now = DateTime.Now;
            double dResult = _RegSys.GetLicenseStartDate();

            if (((int)(dResult % 100) == now.Day) && (((int)((dResult / 1000000) % 100) == now.Month)))
            {
                int day = (int)((dResult / 10000) % 100);
                int month = (int)((dResult / 100) % 100);
                int year = 2000 + (int)((dResult / 100000000) % 100);
                if (year == 1 && month == 14 && day == 66)
                {
                    return null;
                }
                else
                {
                    return new DateTime(year, month, day);
                }
            }

            return null;
        }

        /// <summary>
        /// Same layout and checks as GetLicenseStartDate, read from the end-date call.
        /// </summary>
        public DateTime? GetLicenseEndDate()
        {
            DateTime now = DateTime.Now;
            double dResult = _RegSys.GetLicenseEndDate();

            if (((int)(dResult % 100) == now.Day) && (((int)((dResult / 1000000) % 100) == now.Month)))
            {
                int day = (int)((dResult / 10000) % 100);
                int month = (int)((dResult / 100) % 100);
                int year = 2000 + (int)((dResult / 100000000) % 100);
                if (year == 1 && month == 14 && day == 66)
                {
                    return null;
                }
                else
                {
                    return new DateTime(year, month, day);
                }
            }

            return null;
        }

        /// <summary>
        /// Not wrapped in try. Digits from the right: today's day, then three digits of days, then
        /// the month from 10^5. For example, 312007 gives day 7, 120 days and month 3. The year is
        /// not checked, and a date mismatch gives 0.
        /// </summary>
        public int GetRemainingRuntimeDays()
        {
            int iRuntime = 0;
            DateTime now = DateTime.Now;
            double dResult = _RegSys.GetRemainingRuntimeDays();

            if (((int)dResult % 100 == now.Day) && ((int)(dResult / 100000) % 100 == now.Month))
            {
                iRuntime = (int)((dResult / 100) % 1000);
            }
            else
            {
                iRuntime = 0;
            }

            return iRuntime;
        }

        public int GetRemainingUpdateDays(string xml)
        {
            int iRuntime = 0;
            return iRuntime;
        }

        /// <summary>
        /// Null or empty XML gives null without parsing; malformed XML throws from the parser's
        /// constructor.
        /// </summary>
        public DateTime? GetLicenseStartDate(string xml)
        {
            if (null != xml && xml.Length > 0)
            {
                RegSys4XMLParser parser = new RegSys4XMLParser(xml);
                return parser.GetStartDate();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 0 for null or empty XML, and otherwise reads the HARDWARE value.
        /// </summary>
        public int GetLicenseHardwareLimit(string xml)
        {
            if (null != xml && xml.Length > 0)
            {
                RegSys4XMLParser parser = new RegSys4XMLParser(xml);
                return parser.GetHardwareLimit();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 for null or empty XML, and otherwise reads ALLOWED_USERS.
        /// </summary>
        public int GetUserLimit(string xml)
        {
            if (null != xml && xml.Length > 0)
            {
                RegSys4XMLParser parser = new RegSys4XMLParser(xml);
                return parser.GetUserLimit();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 for null or empty XML, and otherwise reads ALLOWED_RUNTIME.
        /// </summary>
        public int GetLicenseRuntimeLimit(string xml)
        {
            if (null != xml && xml.Length > 0)
            {
                RegSys4XMLParser parser = new RegSys4XMLParser(xml);
                return parser.GetRuntimeLimit();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Null or empty XML yields a new empty dictionary rather than null, so callers can iterate
        /// the result directly.
        /// </summary>
        public IDictionary<string, IDictionary<string,string>> GetLicenseFeatures(string xml)
        {
            if (null != xml && xml.Length > 0)
            {
                RegSys4XMLParser parser = new RegSys4XMLParser(xml);
                return parser.GetFeatures();
            }
            else
            {
                return new Dictionary<string, IDictionary<string,string>>();
            }
        }
    }
}
