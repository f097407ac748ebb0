/*
 * Holds reference items keyed by string. The constructor creates an empty dictionary so callers
 * can add at once. Dictionary.Add throws on a duplicate key, while indexer assignment overwrites.
 */
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.SignalR;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    public class IdentityReferencesCollection
    {
        public Dictionary<string, IdentityReferencesItem> References { get; set; }

        public IdentityReferencesCollection()
        {
            References = new Dictionary<string, IdentityReferencesItem>();
        }
    }
}
