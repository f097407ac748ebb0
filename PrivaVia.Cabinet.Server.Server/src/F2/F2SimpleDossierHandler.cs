using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Read/write handler for simple dossiers
  /// </summary>
  public class F2SimpleDossierHandler : NodeBaseHandler
  {
    /// <summary>
    /// The core handler
    /// </summary>
    protected GenericHandler<F2SimpleDossier> Handler;

    /// <summary>
    /// Handler for simple dossiers
    /// </summary>
    public F2SimpleDossierHandler()
    {
      var relationName = GenericHandler<F2SimpleDossier>.GetRelationName(typeof(F2SimpleDossier));
      this.Handler = new GenericHandler<F2SimpleDossier>(this, LoggingProviderFactory.Construct(relationName, this.CurrentUserInfo));
    }

    /// <summary>
    /// Reads dossiers based on a where clause and parameters
    /// </summary>
    /// <param name="whereClause">The where clause</param>
    /// <param name="parameters">The parameters</param>
    /// <param name="orderBy">ORRDER BY condition</param>
    /// <param name="numbersToFetch">Number of rows to fetch</param>
    /// <returns>The list of dossiers</returns>
    public List<F2SimpleDossier> Read(string whereClause, Dictionary<string, object> parameters, string orderBy = null, int numbersToFetch = -1)
    {
      return Handler.Read(whereClause, parameters, numbersToFetch, orderBy);
    }

    /// <summary>
    /// Reads a F2 dossier object from the database
    /// </summary>
    /// <param name="dossierNodeId">Node ID to the dossier</param>
    /// <param name="useLock">Whether to use lock</param>
    /// <returns>The simple dossier</returns>
    public F2SimpleDossier Read(long dossierNodeId, bool useLock)
    {
      return Handler.Read(new F2SimpleDossier { NodeId = dossierNodeId }, useLock);
    }

    /// <summary>
    /// Gets cases which are F2 dossiers by given case node id (parent id for dossier)
    /// </summary>
    /// <param name="caseNodeId">Node id for the parent case</param>
    /// <param name="maxResults">Max number of results</param>
    /// <returns>List of dossiers</returns>
    public List<F2SimpleDossier> GetF2CaseDossiers(long caseNodeId, int maxResults)
    {
      var param = new Dictionary<string, object> { { "@caseId", caseNodeId } };
      // The caller's maxResults caps the rows returned, and no ordering is requested, so which
      // dossiers are kept when the cap applies is not fixed here.
      var result = Read($"node.parentId = @caseId", param, null, maxResults);
      return result;
    }

    /// <summary>
    /// Get the node id for all replies to the supplied dossier node id
    /// </summary>
    /// <param name="dossierNodeId">The dossier node id to get the replies for</param>
    /// <returns>List of node ids</returns>
    public List<long> GetReplyDossierNodeIdsForDossierOrderedByLatest(long dossierNodeId)
    {
      var param = new Dictionary<string, object> { { "@replyToDossierId", dossierNodeId } };
      // Sorting by mailSendDate descending puts the most recently sent reply first. No limit is
      // passed, so every reply is returned.
      var dossiers = this.Read("EsdhDossierBase.replyToDossier = @replyToDossierId", param, "EsdhDossierBase.mailSendDate desc");
      return dossiers.Select(d => d.NodeId).ToList();
    }

    /// <summary>
    /// Return custom read logic
    /// </summary>
    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
      base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);

      // As in the derived handler, soft-deleted nodes are always excluded, including from the
      // reads by parent case and by reply.
      if (string.IsNullOrEmpty(whereClause))
        whereClause = " node.deleted is null ";
      else
        whereClause += " and node.deleted is null ";
    }
  }
}
