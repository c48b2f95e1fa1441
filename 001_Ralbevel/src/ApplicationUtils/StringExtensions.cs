using System;

namespace Ralbevel.ApplicationUtils
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for an absolute http, https or ftp URL; false for null or an empty string.
        /// </summary>
        public static bool IsValidUrl(this string url)
        {
            Uri uri;
            return !string.IsNullOrEmpty(url)
                && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
        }
    }
}
