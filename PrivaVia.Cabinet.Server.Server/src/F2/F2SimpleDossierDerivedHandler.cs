using System.Collections.Generic;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.F2
{
  /// <summary>
  /// Read/write handler for derived dossiers
  /// </summary>
  public class F2SimpleDossierDerivedHandler : NodeBaseHandler
  {
    /// <summary>
    /// The core handler
    /// </summary>
    protected GenericHandler<F2SimpleDossierDerived> Handler;

    /// <summary>
    /// Handler for simple derived dossiers
    /// </summary>
    public F2SimpleDossierDerivedHandler()
    {
      var relationName = GenericHandler<F2SimpleDossierDerived>.GetRelationName(typeof(F2SimpleDossierDerived));
      this.Handler = new GenericHandler<F2SimpleDossierDerived>(this, LoggingProviderFactory.Construct(relationName, this.CurrentUserInfo));
    }

    /// <summary>
    /// Reads dossiers based on a where clause and parameters
    /// </summary>
    /// <param name="whereClause">The where clause</param>
    /// <param name="parameters">The parameters</param>
    /// <param name="orderBy">ORRDER BY condition</param>
    /// <param name="numbersToFetch">Number of rows to fetch</param>
    /// <returns>The list of dossiers</returns>
    public List<F2SimpleDossierDerived> Read(string whereClause, Dictionary<string, object> parameters, string orderBy = null, int numbersToFetch = -1)
    {
      // Note the argument order: numbersToFetch comes before orderBy here, the reverse of this
      // method's own signature. The default of -1 is passed through as the row limit.
      return Handler.Read(whereClause, parameters, numbersToFetch, orderBy);
    }

    /// <summary>
    /// Reads a F2 dossier object from the database
    /// </summary>
    /// <param name="dossierNodeId">Node ID to the dossier</param>
    /// <param name="useLock">Whether to use lock</param>
    /// <returns>The simple derived dossier</returns>
    public F2SimpleDossierDerived Read(long dossierNodeId, bool useLock)
    {
      return Handler.Read(new F2SimpleDossierDerived { NodeId = dossierNodeId }, useLock);
    }

    /// <summary>
    /// Return custom read logic
    /// </summary>
    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
      base.GetCustomReadSql(ref joinSql, ref whereClause, ref cmdParams, ref preSelect);

      // Deleted nodes are always filtered out, whether or not the caller supplied a where clause.
      // Adding this after the base call keeps the condition present even if the base changes the
      // clause.
      if (string.IsNullOrEmpty(whereClause))
        whereClause = " node.deleted is null ";
      else
        whereClause += " and node.deleted is null ";
    }
  }
}
