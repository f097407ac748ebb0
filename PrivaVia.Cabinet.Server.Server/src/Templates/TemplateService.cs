/*
 * Manages template folders in the node tree on behalf of one user, whose info is fixed when the
 * service is constructed and is passed to the permission checks and node operations. Creating and
 * deleting a folder each pair a public Can... check with an action. The action loads the location
 * by node id, runs the check again and throws UIApplicationException with the check's message if
 * it is refused. Move and rename check their arguments and then call NodeHandler. The existence
 * check runs its own SQL query, and listing sub-folders is handed to DocumentTemplateHandler.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Windows;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.XPath;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class TemplateService
    {
        /// <summary>
        /// Localizes a format string with its arguments, and is used for every user-facing message
        /// below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog logger = LogManager.GetLogger(typeof(TemplateService));

        /// <summary>
        /// Holds the same user for the service's whole lifetime, so create a new instance if the
        /// acting user changes.
        /// </summary>
        private readonly EsdhUserInfo CurrentUserInformation;

        public TemplateService()
        {
            // Resolves the current user from the container at construction, not on each call.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo;
        }
      
        public TemplateService(EsdhUserInfo uinf)
        {
            CurrentUserInformation = uinf;
        }

        /// <summary>
        /// Decides only whether the parent location lets this user add a subfolder; a null parent
        /// fails the Conditions guard with an exception.
        /// </summary>
        public Utility.CanResult CanCreateTemplateFolder(PrivaVia.Product.F2.Common.TemplateLocation parentTemplateLocation)
        {
            Condition.Requires(parentTemplateLocation, "templateLocation").IsNotNull();

            return parentTemplateLocation.CanCreateSubfolder(CurrentUserInformation) ;
        }

        public TemplateLocation CreateTemplateFolder(PrivaVia.Product.F2.Common.Templates.CreateTemplateFolderArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // The parent is loaded by node id and checked here, so callers of this overload cannot
            // skip the permission check.
            PrivaVia.Product.F2.Common.TemplateLocation parentTemplateLocation = this.GetTemplateLocation(args.ParentTemplateFolderNodeId);
            var canResult = this.CanCreateTemplateFolder(parentTemplateLocation);

            if (!canResult.Can) throw new UIApplicationException(canResult.Message);

            // The parent's type is normalized first, and its full path becomes the prefix of the
            // new folder's path.
            return this.CreateTemplateFolder(args.Name, args.ParentTemplateFolderNodeId, GetTypeFromTSL(parentTemplateLocation), parentTemplateLocation.FullTemplatePath);
        }

        /// <summary>
        /// Does no permission check of its own; only the args overload checks first.
        /// </summary>
        public TemplateLocation CreateTemplateFolder(string name, long parentId, TemplateLocation.LocationType type, string fullTemplatePath)
        {
            // Create the group node under the parentId

            string newTitle = name;

            // check is title already exists - if so, add a sequential number that is incremented untill
            // no title with that name exists

            // Used sequential number to make title unique
            int count = 1;

            // Tries suffixes until a free title is found, e.g. if "Plans" and "Plans(1)" exist, it
            // tries "Plans(1)" and then uses "Plans(2)". The counter stops the loop after
            // "Plans(99)" has been tried, and that title is used whether or not it is free.
            while (NodeHandler.HasSubNodesOfTypeWithTitle(parentId, NodeTypes.EsdhTemplateFolder, newTitle) && count < 100)
            {
                newTitle = string.Format("{0}({1})", name, count++);
            }

            // The new node goes at the top of the parent's children.
            long nodeId = NodeHandler.CreateNode(parentId, newTitle, NodeTypes.EsdhTemplateFolder, null, NodeHandler.DocumentInsertPosition.Top);

            var newTL = new TemplateLocation();
            newTL.Type = type;
            // Folders can be created on every type of location
            newTL.NodeId = nodeId;
            newTL.OrganizationTitle = newTitle;
            newTL.HasChildren = false;
            newTL.IsSubFolder = true;
            // Top Position directly after rename
            newTL.Position = null;

            // Builds the path by appending the title and a slash, e.g. parent "Org/" with title
            // "Plans(1)" gives "Org/Plans(1)/".
            newTL.FullTemplatePath = fullTemplatePath + newTL.OrganizationTitle + "/";


            // Allowed is computed from the user's write access on the newly created node, not from
            // the parent.
            newTL.Allowed = HasWriteAccessToLocation(newTL.NodeId);
            newTL.Active = true;
            return newTL;
        }

        /// <summary>
        /// Asks the location's own CanDelete first. Only if that passes does it check for child
        /// nodes, so a permission refusal's message takes precedence. Subfolders are checked before
        /// documents, so a folder holding both is reported as having subfolders.
        /// </summary>
        public PrivaVia.Utility.CanResult CanDeleteTemplateFolder(TemplateLocation templateLocation)
        {
            Condition.Requires(templateLocation, "templateLocation").IsNotNull();

            var canResult = templateLocation.CanDelete(CurrentUserInformation);

            if (canResult.Can)
            {
                if(NodeHandler.HasSubNodesOfType(templateLocation.NodeId, NodeTypes.EsdhTemplateFolder))
                {
                    return CanResult.Failure(_("The folder '{0}' cannot be deleted because it has one ore more subfolders.", templateLocation.OrganizationTitle));
                }
                if (NodeHandler.HasSubNodesOfType(templateLocation.NodeId, NodeTypes.Document))
                {
                    return CanResult.Failure(_("The folder '{0}' cannot be deleted because it is not empty.", templateLocation.OrganizationTitle));
                }
                
            }
            

            return canResult;
        }

        public void DeleteTemplateFolder(DeleteTemplateFolderArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            var toDelete = this.GetTemplateLocation(args.TemplateFolderNodeId);

            var canResult = this.CanDeleteTemplateFolder(toDelete);

            if (!canResult.Can)
            {
                throw new UIApplicationException(canResult.Message);
            }

            // Soft-deletes the whole tree rooted at the folder. A false result is turned into a
            // localized UIApplicationException.
            bool hasDeleted = TreeHandler.SoftDeleteTree(args.TemplateFolderNodeId, true, CurrentUserInformation);

            if (!hasDeleted) throw new UIApplicationException(_("The folder '{0}' cannot be deleted.", toDelete.OrganizationTitle));
        }

        /// <summary>
        /// Returns true on success and reports every failure by throwing. Null or missing ids give
        /// ArgumentNullException, and a node that is not a template folder gives Exception. A name
        /// clash under the target gives ValidationException.
        /// </summary>
        public bool MoveTemplateFolder(MoveTemplateFolderArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            if (!args.SourceNodeId.HasValue)
                throw new ArgumentNullException("args.SourceNodeId");

            if (!args.TargetNodeId.HasValue)
                throw new ArgumentNullException("args.TargetNodeId");

            // A node of the wrong type is reported with the same "Unable to find node" message as
            // one that does not exist.
            if (NodeHandler.ReadNodeType(args.SourceNodeId.Value) != NodeTypes.EsdhTemplateFolder)
                throw new Exception("Unable to find node: " + args.SourceNodeId.Value);

            if (NodeHandler.ReadNodeType(args.TargetNodeId.Value) != NodeTypes.EsdhTemplateFolder)
                throw new Exception("Unable to find node: " + args.TargetNodeId.Value);

            // Check if there are any siblings with the new name 
            if (NodeHandler.HasSubNodesOfTypeWithTitle(args.TargetNodeId.Value, NodeTypes.EsdhTemplateFolder, args.Name))
            {
                // Throw exception if siblings exists
                throw new ValidationException(_("The folder '{0}' cannot be moved, a folder with the name '{0}' already exist!", args.Name));
            }

            // Moves the source node under the target, passing args.Name; the duplicate-name check
            // above uses that same name.
            NodeHandler.MoveNode(args.SourceNodeId.Value, args.TargetNodeId.Value, args.Name, CurrentUserInformation);

            // Update ACL 
            AccessHandler.SetNodeAccessLookup(args.SourceNodeId.Value);
            // These calls run after MoveNode, so both lookups are computed against the tree as it
            // is after the move.
            AccessHandler.SetNodeAccessLookup(args.TargetNodeId.Value);

            return true;
        }

        public string RenameTemplateFolder(RenameTemplateFolderArgs args)
        { 
            if (args == null)
                throw new ArgumentNullException("args");
           
            // args.NodeId must have a value, or .Value throws. The result is whatever RenameNode
            // returns, and no duplicate-title check happens here.
            return NodeHandler.RenameNode(args.Name, args.NodeId.Value, CurrentUserInformation);
        }

        public bool TemplateFolderExists(TemplateFolderExistsArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            // Matches children of the parent that are not deleted and whose name equals the given
            // title exactly.
            string sql = "SELECT 1 from Node where parentId = @parentNodeId and name = @folderName and nodeType=22 and Deleted is null ";

            var db = new DBHandler();
            var cmd = db.BuildCommand(sql);
            cmd.Parameters.Add("@parentNodeId", SqlDbType.BigInt).Value = args.ParentNodeId;
            // A null title is bound as an empty string rather than as DBNull.
            cmd.Parameters.Add("@folderName", SqlDbType.VarChar).Value = args.NewTitle ?? string.Empty;


            // True when the query returns at least one row.
            return db.SqlQuery(cmd).Tables[0].Rows.Count > 0;
        }
        
        /// <summary>
        /// Get sub templatesFolders from current location
        /// </summary>
        /// <param name="args"></param>
        public List<TemplateLocation> GetTemplateSubFolders(GetTemplateSubFoldersArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            if (args.ParentLocation == null)
                throw new ArgumentNullException("args.ParentLocation");

            // Delegates with the parent's FullTemplatePath and the current user; the argument
            // checks above only guard against nulls.
            var results = DocumentTemplateHandler.GetTemplateSubLocations(args.ParentLocation, args.ParentLocation.FullTemplatePath, CurrentUserInformation);
                                                               

            return results;
        }
        

        private bool HasWriteAccessToLocation(long nodeId)
        {

            // Write access is evaluated for the service's stored user.
            return AccessHandler.AccessRightWrite(nodeId, CurrentUserInformation);
        }

        private TemplateLocation GetTemplateLocation(long templateFolderNodeId)
        {
           
            // Loads a location by node id as seen by the stored user; both create and delete use
            // it before running their checks.
            return DocumentTemplateHandler.GetTemplateLocation(templateFolderNodeId, CurrentUserInformation);
        }

        /// <summary>
        /// Maps IsTopAuthority to Organization and passes every other type through unchanged, e.g.
        /// a parent of type IsTopAuthority gives new folders the type Organization.
        /// </summary>
        static internal TemplateLocation.LocationType GetTypeFromTSL(TemplateLocation parentLocation)
        {
            switch (parentLocation.Type)
            {
                case TemplateLocation.LocationType.Organization:
                case TemplateLocation.LocationType.IsTopAuthority:
                    return TemplateLocation.LocationType.Organization;
                default:
                    return parentLocation.Type;
            }
        }
    }
}
