using System;

namespace PrivaVia.Utility
{
    public static class UriExtensions
    {
        /// <summary>
        /// "https://host:8443/a/b?c" gives "https://host:8443"; a default port is left out.
        /// </summary>
        public static string GetSchemeAndHost(this Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Authority);
        }
    }
}
