/*
 * Builds a window from a URL and, when the URL ends in a dot, digits and ".html", parses those
 * digits as an integer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Ralbevel.WebServices
{
    class ServiceWindow:Window
    {
        public ServiceWindow(string sURL)
        {
            Match m = Regex.Match(sURL, @"\.(\d+)\.html$");
            if (m.Success)
            {
                int iSourceID = int.Parse(m.Groups[1].Value);
            }
        }
    }
}
