/*
 * Defines the shared base for tree nodes that are stored in the node relation and serialized with
 * protobuf, plus small DTO and argument types for node info and node locks. NodeBase keeps stored
 * columns such as id, name, parent, display index and bin data. Its derived columns are read from
 * this node's or the parent node's row through SQL mappings. A non-persisted NodePath feeds path
 * display and membership checks. An extension method sorts NodeInfoTypes values into those treated
 * as error info and the rest.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using ProtoBuf;

namespace PrivaVia.Product.F2.Common
{
  [Serializable]
  [Database.Generic.Relation("node")]
  [ProtoContract]
  public abstract class NodeBase : GenericBase
  {
    /// <summary>
    /// Backing field for NodePath; it may hold null, which the getter hides.
    /// </summary>
    private SimpleNode[] _nodePath;


    [NonUIProperty]
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    [ProtoMember(1)]
    public long NodeId { get; set; }

    [NonUIProperty]
    [ProtoMember(2)]
    public string Name { get; set; }

    [NonUIProperty]
    [LogProperty]
    [ProtoMember(3)]
    public long parentId { get; set; }

    [NonUIProperty]
    [Mapping(Field.Ignored)]
    public SimpleNode[] NodePath
    {
      // Returns an empty array instead of null, so DisplayPath and NodePathContains can read
      // Length and loop without null checks.
      get { return _nodePath ?? new SimpleNode[0]; }
      set { _nodePath = value; }
    }

    public abstract NodeTypes NodeType
    {
      get;
    }

    [NonUIProperty]
    [ProtoMember(4)]
    public int? DisplayIndex { get; set; }

    [NonUIProperty]
    [ProtoMember(5)]
    public int? BinnedBy { get; set; }

    [NonUIProperty]
    [ProtoMember(6)]
    public DateTime? BinnedDate { get; set; }

    /// <summary>
    /// Filled from the parent node's row by the Sql mapping rather than from a column of this node.
    /// </summary>
    [NonUIProperty]
    [Mapping(Field.Derived, Sql = "parentNode.Name")]
    [ProtoMember(7)]
    public string ParentNodeName { get; set; }

    [Mapping(Field.Derived, Sql = "parentNode.nodetype")]
    [NonUIProperty]
    [ProtoMember(8)]
    public int ParentNodeType { get; set; }

    [Mapping(Field.Derived, Sql = "Node.Inherit")]
    [NonUIProperty]
    [ProtoMember(9)]

    public bool AccessInherit { get; set; }
    

    [Mapping(Field.Derived, Sql = "parentNode.Inherit")]
    [NonUIProperty]
    [ProtoMember(10)]

    public bool ParentAccessInherit { get; set; }

    [NonUIProperty]
    [Mapping(Field.Ignored)]
    public string DisplayPath
    {
      get
      {
        // Adds a backslash and ellipsis when the last path entry is not this node, which marks a
        // path that stops short of it. For example, a path ending at node 7 shown for node 9 gets
        // the suffix, and an empty path never does.
        return SimpleNode.ToDisplayPath(NodePath)
               + ((NodePath.Length > 0 && NodePath[NodePath.Length - 1].NodeId != NodeId) ? @"\..." : "");
      }
    }
    
    /// <summary>
    /// Scans NodePath in order and returns on the first matching id; an empty path gives false.
    /// </summary>
    public bool NodePathContains(long nodeId)
    {
      foreach (SimpleNode simpleNode in NodePath)
        if (simpleNode.NodeId == nodeId)
          return true;

      return false;
    }
    
    /// <summary>
    /// Builds the lock key from the node id, for example 42 gives doc-42.
    /// </summary>
    public static string DocumentLockKey(long nodeId)
    {
      return $"doc-{nodeId}";
    }
  }  
  [Serializable]
  public class NodeInfoDTO
  {
    [NonUIProperty]
    public long Id { get; set; }
    public long NodeId { get; set; }
    public int? DocId { get; set; }
    public NodeInfoTypes NodeInfoType { get; set; }
    public string InfoFrom { get; set; }
    public DateTime? CreatedDate { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Parameterless constructor for serialization; other code should use the full constructor
    /// below.
    /// </summary>
    [Obsolete("For serialization only!")]
    public NodeInfoDTO()
    {
    }

    public NodeInfoDTO(
      long id,
      long nodeId,
      int? infoForDocId,
      NodeInfoTypes infoType,
      string infoFrom,
      DateTime? createdDate,
      string description
      )
    {
      Id = id;
      NodeId = nodeId;
      DocId = infoForDocId;
      NodeInfoType = infoType;
      InfoFrom = infoFrom;
      CreatedDate = createdDate;
      Description = description;
    }
  }

  public static class NodeInfoTypesExtensions
  {
    /// <summary>
    /// The listed types return true; any value not listed falls to default and returns false.
    /// </summary>
    public static bool IsErrorNodeInfo(this NodeInfoTypes nodeInfoType)
    {
      switch (nodeInfoType)
      {
          case NodeInfoTypes.SendMail:
          case NodeInfoTypes.FolderImport:
          case NodeInfoTypes.MailImport:
          case NodeInfoTypes.PDFGenerator:
          case NodeInfoTypes.Other:
          case NodeInfoTypes.DossierSend:
          case NodeInfoTypes.OutputManagerDispatch:
          case NodeInfoTypes.DigitalMail:
          case NodeInfoTypes.SendToBOM:
          case NodeInfoTypes.F2AntiVirusScannerService:
          case NodeInfoTypes.F2RestAntiVirusScanner:
          case NodeInfoTypes.NgDP:
          return true;
        default:
          return false;
      }
    }
  }

  public class GetNodeLockDefinitionArgs
  {
    public int LockId { get; set; }

    /// <summary>
    /// Private, so callers must use the constructor that sets LockId.
    /// </summary>
    private GetNodeLockDefinitionArgs()
    {
    }

    public GetNodeLockDefinitionArgs(int lockId)
    {
      this.LockId = lockId;
    }
  }

  public class NodeIsLockedArgs
  {
    public long NodeId { get; set; }

    /// <summary>
    /// Private, so callers must use the constructor that sets NodeId.
    /// </summary>
    private NodeIsLockedArgs()
    {
    }

    public NodeIsLockedArgs(long nodeId)
    {
      this.NodeId = nodeId;
    }
  }
}
