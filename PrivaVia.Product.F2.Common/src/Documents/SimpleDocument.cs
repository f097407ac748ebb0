/*
 * Minimal document node marked for the Documents relation, with NodeId as the base-type relation
 * column. NodeType is always Document and is not mapped. Title is the only protobuf member, with
 * field number 1.
 */
using PrivaVia.Database.Generic;
using ProtoBuf;
using System;

namespace PrivaVia.Product.F2.Common.Documents
{
    [Serializable]
    [Relation("Documents", BaseTypeRelationColumn = "NodeId")]
    [ProtoContract]
    public class SimpleDocument : NodeBase
    {
        public SimpleDocument()
        {
        }

        [Mapping(Field.Ignored)]
        public override NodeTypes NodeType
        {
            get { return NodeTypes.Document; }
        }

        [ProtoMember(1)]
        public String Title
        {
            get;
            set;
        }
    }
}
