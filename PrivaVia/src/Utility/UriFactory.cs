using System;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Utility
{
    public static class UriFactory
    {
        /// <summary>
        /// An absolute Uri from a setting or argument; a missing or malformed url throws, naming
        /// what the url is for.
        /// </summary>
        public static Uri New(string url, string description)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new MalformedUrlException($"No url is given for the {description}.");
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                throw new MalformedUrlException($"The url '{url}' for the {description} is not a valid absolute url.");
            return uri;
        }
    }
}
