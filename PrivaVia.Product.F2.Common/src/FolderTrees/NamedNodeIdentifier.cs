/*
 * Identifies a node by id and display name. It can be built from raw values, from a NodeBase's
 * Name, or from a dossier's or case's Title.
 */
using System;

namespace PrivaVia.Product.F2.Common.FolderTrees
{
    public class NamedNodeIdentifier
    {
        public long NodeId { get; set; }

        [Obsolete("For serialization only")]
        public NamedNodeIdentifier()
        {
        }

        public NamedNodeIdentifier(long nodeId, string name)
        {
            NodeId = nodeId;
            Name = name;
        }

        public NamedNodeIdentifier(NodeBase node)
            : this(node.NodeId, node.Name) { }

        public NamedNodeIdentifier(DossierBase dossier)
            : this(dossier.NodeId, dossier.Title) { }

        public NamedNodeIdentifier(CaseBase @case)
            : this(@case.NodeId, @case.Title) { }

        private string _name;
        /// <summary>
        /// The setter rejects null, empty or whitespace with ArgumentException. Every constructor
        /// except the serialization one therefore throws on a blank name or title, while the
        /// serialization one leaves Name null.
        /// </summary>
        public string Name
        {
            get => _name;
            set =>
                _name = !String.IsNullOrWhiteSpace(value)
                ? value
                : throw new ArgumentException($"'{nameof(Name)}' cannot be null or whitespace", nameof(value));
        }
    }
}
