/*
 * Reads license XML into typed values. The constructor parses the string once. Each getter calls
 * GetLicenseElement again to find the license element, then reads one named child. Missing or
 * unparseable values become 0, null or an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Ralbevel.Registration.RegSys4
{
    public class RegSys4XMLParser
    {
        /// <summary>
        /// Both paths are evaluated with the XDocument as context. "LICENSE" matches a root element
        /// of that name, and the second path matches registerSerialResult under an EMRegSys root.
        /// </summary>
        private const string ROOT_LICENSE = "LICENSE";
        private const string ROOT_REGISTER = "EMRegSys/registerSerialResult";
        
        private const string LICENSE_PATH = "LICENSE";
        private const string FREELICENSE_PATH = "FREELICENSE";
        private const string DEMOLICENSE_PATH = "DEMOLICENSE";
        private const string FEATURES_PATH = "FEATURES";
        private const string FEATURE_PATH = "FEATURE";
        private const string HARDWARE_PATH = "HARDWARE";
        private const string SERIAL_PATH = "SERIAL";
        private const string USERS_PATH = "ALLOWED_USERS";
        private const string RUNTIME_PATH = "ALLOWED_RUNTIME";
        private const string START_PATH = "REGISTERD_AT";
        private const string FEATURE_NAME_PATH = "NAME";
        private const string FEATURE_ALLOWED_COUNT_PATH = "ALLOWED_COUNT";
        private const string FEATURE_ALLOWED_RUNS_PATH = "ALLOWED_RUNS";

        private XDocument document;

        /// <summary>
        /// Malformed XML and a document without a root both reach the caller as exceptions, so a
        /// constructed parser always has a rooted document.
        /// </summary>
        public RegSys4XMLParser(string xml)
        {
            try
            {
                document = XDocument.Parse(xml);
                if (null == document || null == document.Root)
                {
                    throw new Exception("Invalid XML-Result!");
                }
            }
            catch (Exception e)
            {                
                throw e;
            }
        }

        /// <summary>
        /// Search order: a LICENSE root is returned as is. Otherwise, under
        /// EMRegSys/registerSerialResult, the first child found among LICENSE, DEMOLICENSE and
        /// FREELICENSE is returned, or null if none exists.
        /// </summary>
        private XElement GetLicenseElement()
        {
            XElement rootElem = document.XPathSelectElement(ROOT_LICENSE);
            
            if (null == rootElem)
            {
                rootElem = document.XPathSelectElement(ROOT_REGISTER);
            }
            else 
            {
                return rootElem;
            }

            XElement licElem = rootElem.XPathSelectElement(LICENSE_PATH);
            if (null == licElem)
            {
                licElem = rootElem.XPathSelectElement(DEMOLICENSE_PATH);
            }
            if (null == licElem)
            {
                licElem = rootElem.XPathSelectElement(FREELICENSE_PATH);
            }
            return licElem;
        }

        /// <summary>
        /// The names are compared as XNames without a namespace, so namespaced elements never
        /// match.
        /// </summary>
        public bool IsDemo()
        {
            XElement licElem = GetLicenseElement();
            if (null != licElem)
            {
                if ((licElem.Name == DEMOLICENSE_PATH) || (licElem.Name == FREELICENSE_PATH))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A LICENSE root also counts, because GetLicenseElement returns the root itself in that
        /// case.
        /// </summary>
        public bool IsFullLicense()
        {
            XElement licElem = GetLicenseElement();
            if (null != licElem)
            {
                if (licElem.Name == LICENSE_PATH)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the full feature dictionary just to test its count.
        /// </summary>
        public bool HasFeatures()
        {
            if (GetFeatures().Count <= 0)
            {
                return false;
            }
            return true;
        }

        public string GetSerial()
        {
            XElement element = GetLicenseElement().XPathSelectElement(SERIAL_PATH);
            if (null != element)
            {
                return element.Value;
            }
            return null;
        }

        /// <summary>
        /// DateTime.Parse uses the current culture, so the same text can parse differently on other
        /// machines. Unparseable text gives null.
        /// </summary>
        public DateTime? GetStartDate()
        {
            XElement element = GetLicenseElement().XPathSelectElement(START_PATH);
            if (null != element)
            {
                string val = element.Value;
                if (null != val && val.Length > 0)
                {
                    try
                    {
                        return DateTime.Parse(val);
                    }
                    catch (Exception)
                    {
                        DateTime? x = null;
                        return x;
                    }
                }
                else 
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// int.Parse accepts surrounding whitespace and a sign. Non-numeric or out-of-range text
        /// gives 0, the same value as a missing element.
        /// </summary>
        public int GetHardwareLimit()
        {
            XElement element = GetLicenseElement().XPathSelectElement(HARDWARE_PATH);
            if (null != element)
            {
                try
                {
                    return int.Parse(element.Value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same parsing rules as GetHardwareLimit, applied to ALLOWED_USERS.
        /// </summary>
        public int GetUserLimit()
        {
            XElement element = GetLicenseElement().XPathSelectElement(USERS_PATH);
            if (null != element)
            {
                try
                {
                    return int.Parse(element.Value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same parsing rules as GetHardwareLimit, applied to ALLOWED_RUNTIME.
        /// </summary>
        public int GetRuntimeLimit()
        {
            XElement element = GetLicenseElement().XPathSelectElement(RUNTIME_PATH);
            if (null != element)
            {
                try
                {
                    return int.Parse(element.Value);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns a map from feature NAME text to an inner map of the raw ALLOWED_COUNT and/or
        /// ALLOWED_RUNS strings, keyed by element local name. A FEATURE without NAME is skipped,
        /// only the first matching child of each name is read, and a repeated NAME makes Add throw
        /// ArgumentException.
        /// </summary>
        public IDictionary<string, IDictionary<string,string>> GetFeatures()
        {
            IDictionary<string, IDictionary<string,string>> dict = new Dictionary<string, IDictionary<string,string>>();

            XElement element = GetLicenseElement().XPathSelectElement(FEATURES_PATH);
            if (null != element)
            {
                IEnumerable<XElement> features = element.XPathSelectElements(FEATURE_PATH);
                if (null != features)
                {
                    foreach (XElement featElem in features)
                    {
                        XElement name = featElem.XPathSelectElement(FEATURE_NAME_PATH);
                        XElement count = featElem.XPathSelectElement(FEATURE_ALLOWED_COUNT_PATH);
                        XElement runs = featElem.XPathSelectElement(FEATURE_ALLOWED_RUNS_PATH);

                        if (null != name)
                        {
                            IDictionary<string, string> propDict = new Dictionary<string, string>();
                            if (null != count)
                            {
                                propDict.Add(count.Name.LocalName, count.Value);
                            }
                            if(null != runs)
                            {
                                propDict.Add(runs.Name.LocalName, runs.Value);
                            }
                            dict.Add(name.Value, propDict);
                        }
                    }
                }
            }

            return dict;
        }
    }
}
