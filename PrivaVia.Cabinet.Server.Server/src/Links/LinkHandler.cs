using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Links: nodes in a folder that point at a dossier or case (TargetId). Reads and writes go
    /// through the node access checks of NodeBaseHandler; creating and deleting a link raises
    /// Link.LinkCreated and Link.LinkDeleted.
    /// </summary>
    public class LinkHandler : NodeBaseHandler
    {
        private readonly GenericHandler<Link> handler;

        public LinkHandler()
        {
            handler = new GenericHandler<Link>(this);
        }

        /// <summary> The links in the folder. </summary>
        public List<Link> GetParentLinks(long folderNodeId) =>
            handler.Read("node.parentId = @folderNodeId and node.deleted is null", new Dictionary<string, object> { ["@folderNodeId"] = folderNodeId });

        /// <summary> The links that point at the node. </summary>
        public List<Link> GetLinks(long targetNodeId) =>
            handler.Read("Links.TargetId = @targetNodeId and node.deleted is null", new Dictionary<string, object> { ["@targetNodeId"] = targetNodeId });

        /// <summary> Links the nodes into the folder; a node already linked there is skipped. </summary>
        public void CreateLinks(long folderNodeId, List<long> targetNodeIds)
        {
            var linked = new HashSet<long>(GetParentLinks(folderNodeId).Select(l => l.TargetId));
            foreach (var targetNodeId in targetNodeIds.Where(linked.Add))
            {
                handler.Create(new Link { Name = NodeHandler.ReadNodeName(targetNodeId), parentId = folderNodeId, TargetId = targetNodeId, Created = DateTime.Now });
                Link.DoLinkCreated(this, targetNodeId, folderNodeId);
            }
        }

        private void Delete(IEnumerable<Link> links)
        {
            foreach (var link in links.ToList())
            {
                handler.Delete(link);
                Link.DoLinkDeleted(this, link.TargetId, link.parentId);
            }
        }

        public void DeleteLinks(long folderNodeId, List<long> targetNodeIds) =>
            Delete(GetParentLinks(folderNodeId).Where(l => targetNodeIds.Contains(l.TargetId)));

        public void DeleteAllLinksInFolder(long folderNodeId) => Delete(GetParentLinks(folderNodeId));

        public void DeleteAllLinksToNodeInFolders(List<long> folderNodeIds, long targetNodeId) =>
            Delete(GetLinks(targetNodeId).Where(l => folderNodeIds.Contains(l.parentId)));

        /// <summary> Removes every link that points at the node. </summary>
        public void DeleteAllLinks(long targetNodeId) => Delete(GetLinks(targetNodeId));
    }
}
