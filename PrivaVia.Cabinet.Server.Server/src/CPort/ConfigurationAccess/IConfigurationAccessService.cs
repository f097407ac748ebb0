using CPort.Domain.Report;
using System.Collections.Generic;
using CPort.Domain.Interfaces;
using PrivaVia.Product.F2.Common.Interfaces;

namespace PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess
{
  /// <summary>
  /// Interface for Configuration Access Service
  /// </summary>
  public interface IConfigurationAccessService
  {
    /// <summary>
    /// Returns all accessparties matching the searchText if specified
    /// </summary>
    List<AccessParty> GetAccessParties(string searchText);

    /// <summary>
    /// Returns accessparties for the provided nodeids. Caches the nodes returned for 
    /// subsequent requests.
    /// </summary>
    Dictionary<long, List<AccessParty>> GetAccessPartiesForNodeIds(IEnumerable<INodeId> nodes);

    /// <summary>
    /// Returns accessparties for the provided staff ids
    /// </summary>
    /// <param name="staffIds">The staff ids</param>
    Dictionary<int, AccessParty> GetAccessPartiesForStaffIds(ICollection<int> staffIds);

    /// <summary>
    /// Retrieve the current nodeaccess settings for the provided configurtion
    /// If returned value is null, then everybody has access
    /// </summary>
    /// <param name="provider">A report configuration</param>
    /// <returns>List of accessparties with access or null</returns>
    List<AccessParty> GetConfigurationNodeAccess(INodeAccessInfoProvider provider);

    /// <summary>
    /// Retrieve a list of AccessParty associated with the given node
    /// </summary>
    /// <param name="node">some node</param>
    /// <returns>List of accessparties</returns>
    List<AccessParty> GetNodeAccessParties(INodeId node);
    
    /// <summary>
    /// Update Configuration access if changed
    /// </summary>
    /// <param name="configuration">A report configuration</param>
    void UpdateConfigurationNodeAccess(INodeAccessInfoProvider configuration);

    /// <summary>
    /// Get user entry representing the "admin only" entry, for internal use
    /// </summary>
    /// <returns>admin only entry</returns>
    AccessParty GetAdminOnlyToken();
  }
}
