// A small replacement for Ramone, written from the project's calls: media types.
using System;

namespace Ramone
{
    /// <summary>A media type such as "application/xml"; parameters after ';' are ignored when matching.</summary>
    public class MediaType
    {
        public static readonly MediaType ApplicationJson = new MediaType("application/json");
        public static readonly MediaType ApplicationXml = new MediaType("application/xml");
        public static readonly MediaType TextXml = new MediaType("text/xml");
        public static readonly MediaType TextPlain = new MediaType("text/plain");
        public static readonly MediaType ApplicationFormUrlEncoded = new MediaType("application/x-www-form-urlencoded");
        public static readonly MediaType MultipartFormData = new MediaType("multipart/form-data");
        public static readonly MediaType Wildcard = new MediaType("*/*");

        public string FullType { get; }

        public MediaType(string fullType)
        {
            FullType = fullType ?? throw new ArgumentNullException(nameof(fullType));
        }

        private string Bare => FullType.Split(';')[0].Trim().ToLowerInvariant();

        /// <summary>True when both name the same type, or either is a wildcard ("*/*" or "text/*").</summary>
        public bool Matches(MediaType other)
        {
            if (other == null)
                return false;
            string[] a = Bare.Split('/'), b = other.Bare.Split('/');
            return (a[0] == "*" || b[0] == "*" || a[0] == b[0])
                && (a.Length < 2 || b.Length < 2 || a[1] == "*" || b[1] == "*" || a[1] == b[1]);
        }

        public static explicit operator MediaType(string fullType) => new MediaType(fullType);

        public override string ToString() => FullType;

        public override bool Equals(object obj) => obj is MediaType m && m.Bare == Bare;

        public override int GetHashCode() => Bare.GetHashCode();
    }
}
