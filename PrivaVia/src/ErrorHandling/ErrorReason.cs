using System;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Why an operation failed, named by a fixed key (ExternalId). Reasons with the same key are
    /// equal, since each named reason is created anew on every access.
    /// </summary>
    [Serializable]
    public class ErrorReason
    {
        public string ExternalId { get; set; }

        public ErrorReason() { }

        public ErrorReason(string externalId)
        {
            ExternalId = externalId;
        }

        protected static ErrorReason CreateErrorReason(string externalId) => new ErrorReason(externalId);

        public override bool Equals(object obj) => obj is ErrorReason other && other.ExternalId == ExternalId;

        public override int GetHashCode() => ExternalId?.GetHashCode() ?? 0;

        public static bool operator ==(ErrorReason a, ErrorReason b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ErrorReason a, ErrorReason b) => !(a == b);

        public override string ToString() => ExternalId;
    }
}
