/*
 * Carries a node's id, name, type, access rights and deletion and child flags as a plain
 * serializable record. ToDisplayPath joins a chain of nodes into a backslash path.
 */
using System;
using System.Text;

namespace PrivaVia.Product.F2.Common
{
	[Serializable]
	public class SimpleNode
	{
		public long NodeId { get; set; }
		public string NodeName { get; set; }
		public NodeTypes NodeType { get; set; }
		public bool NodeAccessRead { get; set; }
		public bool NodeAccessWrite { get; set; }
		public bool NodeAccessAdmin { get; set; }
		public bool Deleted { get; set; }
		public bool HasChildren { get; set; }

		public SimpleNode()
		{

		}
		public SimpleNode(long nodeId, string nodeName, NodeTypes nodeType, bool read, bool write, bool admin, bool deleted, bool haschildren)
		{
			this.NodeId = nodeId;
			this.NodeName = nodeName;
			this.NodeType = nodeType;
			this.NodeAccessRead = read;
			this.NodeAccessWrite = write;
			this.NodeAccessAdmin = admin;
			this.Deleted = deleted;
			this.HasChildren = haschildren;
		}

		public override string ToString()
		{
			return this.NodeName;
		}

		/// <summary>
		/// Each node adds a backslash and its name. Example: nodes "A" and "B" give "\A\B"; an
		/// empty array gives "\".
		/// </summary>
		public static string ToDisplayPath(SimpleNode[] NodePath)
		{
			if (NodePath.Length == 0) return @"\";
			StringBuilder path = new StringBuilder();
			foreach (SimpleNode n in NodePath)
			{
				path.Append(@"\").Append(n.NodeName);
			}
			return path.ToString();
		}
	}
}
