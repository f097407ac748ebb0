/*
 * Creates an organization folder node under a parent and, depending on two flags, the access
 * groups, access grants and child folders that go with it. Create stores the folder through the
 * generic handler built in the constructor, so folder.NodeId exists before the group, access and
 * child-node calls that use it. Groups are created before the grants because the grants take the
 * new group ids. Every path ends by adding a Templates folder and returns the new node id.
 */
using System.Diagnostics.CodeAnalysis;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Linq;
using PrivaVia.Utility;
using log4net;


namespace PrivaVia.Cabinet.Server.Server {
  internal class EsdhOrganizationFolderHandler : NodeBaseHandler {
    public EsdhOrganizationFolderHandler() {
      this.handler = new GenericHandler<EsdhOrganizationFolder>( this );
    }

    /// <summary>
    /// All three out values are assigned on every path: a group id when that group was created,
    /// null otherwise. Example: isAuthority false and createAccessGroup true gives the default and
    /// read-access ids and a null AccessAll id; both flags false gives three nulls and only the
    /// folder plus Templates.
    /// </summary>
    public long Create(
      long parentNodeId,
      string organizationTitle,
      bool isAuthority,
      bool createAccessGroup,
      out int? accessGroupId,
      out int? readAccessGroupId,
      out int? accessAllGroupId
    ) {
      var folder = new EsdhOrganizationFolder();
      folder.Name = organizationTitle;
      folder.parentId = parentNodeId;
      // Every grant and child node below reads folder.NodeId, so the folder has to be stored
      // first.
      this.handler.Create( folder );
      if ( isAuthority || createAccessGroup ) {
        accessGroupId = GroupHandler.CreateGroup( organizationTitle, "Default group for " + organizationTitle );
        readAccessGroupId = GroupHandler.CreateGroup( organizationTitle + "-Readaccess", "Default readaccess group for " + organizationTitle );
        if ( isAuthority ) {
          accessAllGroupId = GroupHandler.CreateGroup( organizationTitle + "-AccessAll", "Default AccessAll group for " + organizationTitle );
          EmployeeHandler.CreateEmployeeGroup( 0, accessAllGroupId.Value );
        } else {
          accessAllGroupId = null;
        }
        EmployeeHandler.CreateEmployeeGroup( 0, accessGroupId.Value );
      } else {
        accessGroupId = null;
        readAccessGroupId = null;
        accessAllGroupId = null;
      }
      // isAuthority takes precedence over createAccessGroup: with both flags true only this branch
      // runs, and here only the default group is granted access on the node.
      if ( isAuthority ) {
        AccessHandler.InsertIntoNodeAccess( folder.NodeId, null, accessGroupId, NodeAccess.AccessDimensions.DMSAccess, true, true, false, false );
        // Inheritance from the parent is switched off, so the folder's access comes from the
        // grants made in this branch.
        AccessHandler.SetNodeInherit( folder.NodeId, false, this.CurrentUserInfo, false );
        AccessHandler.SetNodeAccessLookup( folder.NodeId, NodeAccess.AccessDimensions.DMSAccess, true );
        NodeHandler.CreateNode( folder.NodeId, "Drafts", NodeTypes.EsdhDraftFolder );
        NodeHandler.CreateNode( folder.NodeId, "Library", NodeTypes.LibraryFolder );
        // The current user holds DMS access on the folder only while the shared folder is created
        // and loses it right after; the lookup is then rebuilt so it reflects the removal.
        AccessHandler.AddEmployeeNodeAccess( folder.NodeId, this.CurrentUserInfo.StaffId, NodeAccess.AccessDimensions.DMSAccess, true, true, false, false, this.CurrentUserInfo, true );
        new FolderHandler().CreateWithDefaultLayout( folder.NodeId, _( "Shared Folders ({0})", organizationTitle ), null, Folder.FolderTypes.Portfolio );
        AccessHandler.RemoveEmployeeNodeAccess( folder.NodeId, this.CurrentUserInfo.StaffId, NodeAccess.AccessDimensions.DMSAccess, true, true, false, false, this.CurrentUserInfo, true );
        AccessHandler.SetNodeAccessLookup( folder.NodeId, NodeAccess.AccessDimensions.DMSAccess, true );
        DbSequenceHandler.CreateSequence( folder.NodeId, "DocumentNumber" );
      } else if ( createAccessGroup ) {
        AccessHandler.InsertIntoNodeAccess( folder.NodeId, null, accessGroupId, NodeAccess.AccessDimensions.DMSAccess, true, true, false, false );
        AccessHandler.InsertIntoNodeAccess( folder.NodeId, null, readAccessGroupId, NodeAccess.AccessDimensions.DMSAccess, true, true, false, false );
        AccessHandler.SetNodeAccessLookup( folder.NodeId, NodeAccess.AccessDimensions.DMSAccess, true );
        NodeHandler.CreateNode( folder.NodeId, "Drafts", NodeTypes.EsdhDraftFolder );
      }
      NodeHandler.CreateNode( folder.NodeId, "Templates", NodeTypes.EsdhTemplateFolder );
      return folder.NodeId;
    }

    [Relation( null )]
    private class EsdhOrganizationFolder : NodeBase {
      public override NodeTypes NodeType {
        get {
          return NodeTypes.EsdhOrganizationFolder;
        }
      }
    }

    /// <summary>
    /// Localizes the Shared Folders title, with the organization title filled into {0}.
    /// </summary>
    static LocalizeFormatDelegate _ = new( FileLocalizer.Default.Localize );
    static readonly log4net.ILog logger = LogManager.GetLogger( typeof( EsdhOrganizationFolderHandler ) );
    readonly GenericHandler<EsdhOrganizationFolder> handler;
  }
}
