/*
 * Makes every HTTP request from this web client share one cookie container, so cookies received in
 * one response are sent again on later requests.
 */
using System;
using System.Net;

namespace MovieSaver4
{
    public class CookieAwareWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest tReq = base.GetWebRequest(address);
            if (tReq is HttpWebRequest)
            { (tReq as HttpWebRequest).CookieContainer = m_container; }
            return tReq;
        }
        public CookieContainer m_container = new CookieContainer();
    }
}
