using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Party entries are transferred with protobuf, so the ProtoMember numbers must stay stable
    /// once used.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class EsdhPartyWithId : GenericBase, ICloneable
    {
        [ProtoMember(1)]
        public int? DocId { get; set; }
        
        [NonUIProperty]
        [ProtoMember(2)]
        public long? Id { get; set; }

        [NonUIProperty]
        [ProtoMember(3)]
        public long? NodeId { get; set; }

        [ProtoMember(5)]
        public string Name { get; set; }
    
        /// <summary>
        /// Tag 55 leaves the lower numbers free. Subclasses start at 102.
        /// </summary>
        [ProtoMember(55)]
        public PartyType? Type { get; set; }

        public EsdhPartyWithId()
        {

        }

        public EsdhPartyWithId(EsdhPartyWithId src)
        {
            DocId = src.DocId;
            Id = src.Id;
            NodeId = src.NodeId;
            Name = src.Name;
            Type = src.Type;
        }

        /// <summary>
        /// Virtual so that subclasses return a copy of their own type.
        /// </summary>
        public virtual object Clone()
        {
            return new EsdhPartyWithId(this);
        }
    }
}
