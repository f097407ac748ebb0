/*
 * Identifies a party by DocId alone: instances with equal DocId compare equal and hash alike
 * whatever their Name, so hashed collections treat them as one.
 */
using Newtonsoft.Json;
using System;

namespace CPort.Domain.Report
{
    public class AccessParty : IEquatable<AccessParty>
    {
        public string Name { get; set; }
        public int DocId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as AccessParty;
            if (other == null)
                return false;
            return Equals(other);
        }

        public bool Equals(AccessParty other)
        {
            if (other == null)
                return false;
            return DocId.Equals(other.DocId);
        }

        public override int GetHashCode()
        {
            // The DocId itself serves as the hash, matching equality.
            return DocId;
        }

    }
}
