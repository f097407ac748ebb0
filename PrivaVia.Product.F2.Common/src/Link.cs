/*
 * A persistable link node whose row in Links joins its base node through nodeId and holds a target
 * id and a creation time. The static LinkCreated and LinkDeleted events are raised through
 * DoLinkCreated and DoLinkDeleted. Copying goes through ReflectionHelper with a property list read
 * once per process.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;
  using System.Reflection;

  using PrivaVia.Database.Generic;
  using PrivaVia.Utility;

  [Relation("Links", BaseTypeRelationColumn="nodeId")]
  public class Link : NodeBase
  {
    public delegate void LinkEventHandler(object sender, long dossierNode, long folderNode);
    public static event LinkEventHandler LinkCreated;
    public static event LinkEventHandler LinkDeleted;
    /// <summary>
    /// Read once, when the type is first used, and shared by every copy.
    /// </summary>
    private static PropertyInfo[] propertyInfo = typeof(Link).GetProperties();

    public long _targetId;
    public DateTime _created;

    public long TargetId
    {
      get { return _targetId; }
      set { _targetId = value; }
    }

    public DateTime Created
    {
      get { return _created; }
      set { _created = value; }
    }

    public Link() { }
    public Link(Link copyFrom)
    {
      this.CopyAllFrom(copyFrom);
    }

    [Mapping(Field.Ignored)]
    public override NodeTypes NodeType
    {
      // Always DocumentLink, and mapped as ignored, so it is not stored.
      get { return NodeTypes.DocumentLink; }
    }

    public void CopyAllFrom(Link copyFrom)
    {
      ReflectionHelper.MapProperties(copyFrom, this, typeof(Link), propertyInfo);
    }

    public static void DoLinkCreated(object sender, long dossierNode, long folderNode)
    {
      // Raises the event only when at least one handler is attached. Handlers receive the sender
      // and the dossier and folder node ids.
      if (LinkCreated != null)
        LinkCreated(sender, dossierNode, folderNode);
    }

    public static void DoLinkDeleted(object sender, long dossierNode, long folderNode)
    {
      if (LinkDeleted != null)
        LinkDeleted(sender, dossierNode, folderNode);
    }
  }
}
