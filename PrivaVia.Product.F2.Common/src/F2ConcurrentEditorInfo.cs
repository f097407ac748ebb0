/*
 * Extends the base concurrent-editor record with the id and type of the node being edited. Both
 * are nullable, left null by the parameterless constructor, and marked for Protobuf.
 */
using System;
using PrivaVia.DocumentEditors;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{

    [Serializable]
    public class F2ConcurrentEditorInfo : ConcurrentEditorInfo
    {

        [Protobuf]
        [Version(2, 17)]
        public long? NodeId { get; set; }

        [Protobuf]
        [Version(2, 17)]
        public NodeTypes? NodeType { get; set; }

        public F2ConcurrentEditorInfo()
            : base()
        { }

        public F2ConcurrentEditorInfo(string userName, int userId, DateTime startTime, EditorSpecializationEnum editorSpecialization, long? nodeId, NodeTypes? nodeType)
            : base(userName, userId, startTime, editorSpecialization)
        {
            NodeId = nodeId;
            NodeType = nodeType;
        }

    }
}
