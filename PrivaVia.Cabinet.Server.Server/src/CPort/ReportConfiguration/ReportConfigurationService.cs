/*
 * Serves report configurations and enforces access on them. A user with the CPort access privilege
 * reads through the admin handler and anyone else through the regular handler, while listing
 * requires the extended user license. Listing runs one pipeline: read the entries, drop those
 * whose foundation is unavailable, convert them to metadata DTOs, swap each foundation id for its
 * name, then attach access parties and author and updater details. Saving validates against the
 * foundation, then creates or updates the node, then writes node access, then reads the stored
 * configuration back. Creating, updating and deleting all require the CPort privilege.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration;

using Handlers;
using Validators;
using ConfigurationAccess;
using ErrorHandling;
using global::CPort.Domain.Configuration;
using global::CPort.Domain.Foundation;
using global::CPort.Domain.Interfaces;
using global::CPort.Domain.Report;
using DBEntities;
using Linq;
using global::PrivaVia.Log;
using Mappers;
using Newtonsoft.Json;
using Product.F2.Common.CurrentUser;
using Product.F2.Common.Interfaces;
using Product.F2.Common.License;
using static Product.F2.Common.RolePrivilege;
using ReportFoundation;
using Server.ReportConfiguration;
using Server.ReportConfiguration.Handlers;

public class ReportConfigurationService : IReportConfigurationService
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportConfigurationService));
        
    private ILicenseService LicenseService { get; }
    private ICurrentUserService CurrentUserService { get; }
    private IFoundationService FoundationService { get; }
    private IConfigurationAccessService ConfigurationAccessService { get; }
    private IConfigurationHandlerFactory ConfigurationHandlerFactory { get; }

    private bool HasExtendedUserLicense => LicenseService.LicenseInformation.F2AnalyticsExtendedUserAccessLicensed;
    /// <summary>
    /// Holds when the current user has the CPort access privilege; it picks the admin handler on
    /// reads and guards every change.
    /// </summary>
    private bool IsCPortAdmin => CurrentUserService.Context.HasPrivilege(PrivilegeTypeType.AccessToCPort);

    public ReportConfigurationService(
        ILicenseService licenseService,
        ICurrentUserService userService,
        IConfigurationHandlerFactory configurationhandlerFactory,
        IFoundationService foundationService,
        IConfigurationAccessService configurationAccessService)
    {
        LicenseService = licenseService;
        CurrentUserService = userService;
        ConfigurationHandlerFactory = configurationhandlerFactory;
        FoundationService = foundationService;
        ConfigurationAccessService = configurationAccessService;
    }

    /// <summary>
    /// Reads the entry through the handler that matches the caller's privilege, converts it to a
    /// DTO, then fills AccessParties from the access service using that DTO.
    /// </summary>
    public ConfigurationDTO GetConfiguration(long nodeId)
    {
        var configurationEntry = IsCPortAdmin
            ? ConfigurationHandlerFactory.GetAdminHandler().Get(nodeId)
            : ConfigurationHandlerFactory.GetHandler().Get(nodeId);
        var configuration = ConfigurationConverter.ToDTO(configurationEntry);
        configuration.AccessParties = ConfigurationAccessService.GetConfigurationNodeAccess(configuration);
        
        return configuration;
    }

    /// <summary>
    /// Throws AccessDeniedException for callers without the CPort privilege instead of falling back
    /// to the regular handler.
    /// </summary>
    public List<ConfigurationMetaDataDTO> GetReportsMetaDataAsAdmin()
    {
        if (!IsCPortAdmin)
            throw new AccessDeniedException("You must be cport administrator to accesss this functionality");
        return GetReportsMetaData(ConfigurationHandlerFactory.GetAdminHandler());
    }

    /// <summary>
    /// Returns false without reading anything when the license is missing; otherwise true only if
    /// at least one entry has a foundation that is currently available.
    /// </summary>
    public bool HasAccessToAnyReportConfigurations()
    {
        if (!HasExtendedUserLicense)
        {
            Logger.Debug("User does not have access to any configurations");
            return false;
        }

        var reports = ConfigurationHandlerFactory.GetHandler().Read();
        reports = FilterBasedOnAvailableFoundations(reports);
        return reports.Any();
    }

    /// <summary>
    /// Unlike HasAccessToAnyReportConfigurations, a missing license throws here rather than
    /// yielding an empty result.
    /// </summary>
    public List<ConfigurationMetaDataDTO> GetReportsMetaData()
    {
        if (!HasExtendedUserLicense)
            throw new AccessDeniedException("You do not have access to this functionality");
        return GetReportsMetaData(ConfigurationHandlerFactory.GetHandler());
    }

    /// <summary>
    /// Filtering comes before conversion, so every DTO's ReportType still holds an available
    /// foundation id when it is mapped to a name. The filtered entries, including any that failed
    /// conversion, go on to the staff lookup, which is keyed by the DTOs' NodeIds.
    /// </summary>
    private List<ConfigurationMetaDataDTO> GetReportsMetaData(IConfigurationHandler handler)
    {
        var entries = handler.Read();
        entries = FilterBasedOnAvailableFoundations(entries);
        var configurationsMetaData = TryConvertEntries(entries);

        var foundations = FoundationService.GetFoundations().ToDictionary(foundation => foundation.Id, foundation => foundation.Name);
        // Overwrites ReportType in place, so it holds a foundation id before this line and that
        // foundation's display name after it. A ReportType with no matching foundation Id throws
        // KeyNotFoundException.
        configurationsMetaData.ForEach(metaData => metaData.ReportType = foundations[metaData.ReportType]);

        AddAccessPartiesToAllMetaData(configurationsMetaData);
        AddEmployeeInfoToAllMetaData(entries, configurationsMetaData);

        return configurationsMetaData;
    }

    /// <summary>
    /// Only a JsonException is caught, and that entry is logged and left out, so the result can be
    /// shorter than the input. Any other exception propagates.
    /// </summary>
    private static List<ConfigurationMetaDataDTO> TryConvertEntries(List<ConfigurationEntry> entries)
    {
        var convertedEntries = new List<ConfigurationMetaDataDTO>();
        foreach (var entry in entries)
        {
            try
            {
                convertedEntries.Add(ConfigurationConverter.ToMetaDataDTO(entry));
            }
            catch (JsonException)
            {
                Logger.Error($"An error occurred when converting ConfigurationEntry {entry.NodeId} to a MetaDataDTO");
            }
        }

        return convertedEntries;
    }

    /// <summary>
    /// Keeps entries whose ReportFoundationId appears among the available foundation ids, in their
    /// original order. The ids are put in a HashSet so each lookup is constant time.
    /// </summary>
    private List<ConfigurationEntry> FilterBasedOnAvailableFoundations(List<ConfigurationEntry> entries)
    {
        var foundationIds = FoundationService.GetFoundationIds().ToHashSet();
        return entries.Where(entry => foundationIds.Contains(entry.ReportFoundationId)).ToList();
    }

    /// <summary>
    /// Fetches access parties for all node ids in one batched call, then assigns them per DTO.
    /// </summary>
    private void AddAccessPartiesToAllMetaData(IEnumerable<ConfigurationMetaDataDTO> allConfigurationsMetaData)
    {
        var accessPartyDict = ConfigurationAccessService.GetAccessPartiesForNodeIds(allConfigurationsMetaData);
        foreach (var configurationMetaData in allConfigurationsMetaData)
            AddAccessPartiesToMetaData(configurationMetaData, accessPartyDict);
    }

    /// <summary>
    /// Every NodeId must be a key in the dictionary. A configuration that neither inherits access
    /// nor lists any party gets the admin-only token appended to its list, so the list it receives
    /// is never empty.
    /// </summary>
    private void AddAccessPartiesToMetaData(INodeAccessInfoProvider configuration,
        Dictionary<long, List<AccessParty>> accessPartyDict)
    {
        var accessParties = accessPartyDict[configuration.NodeId];
        if (!configuration.InheritAccessFromParentHieracy && !accessParties.Any())
        {
            Logger.Info($"Configuration (nodeId: {configuration.NodeId}) is only accessible to admins, adding admin token");
            accessParties.Add(ConfigurationAccessService.GetAdminOnlyToken());
        }
        
        configuration.AccessParties = accessParties;
    }

    /// <summary>
    /// Resolves each staff id once in a single batched call. For example, entries with (author 5,
    /// updater 7) and (author 7, updater 9) query ids 7, 9 and 5. Building the NodeId map throws if
    /// two entries share a NodeId, and every author and updater id must come back in the returned
    /// dictionary.
    /// </summary>
    private void AddEmployeeInfoToAllMetaData(IEnumerable<ConfigurationEntry> entries,
        List<ConfigurationMetaDataDTO> allConfigurationsMetaData)
    {
        var staffIds = entries.Select(entry => entry.UpdaterStaffId).Union(entries.Select(entry => entry.AuthorStaffId))
            .Distinct().ToList();
        var accessPartyDict = ConfigurationAccessService.GetAccessPartiesForStaffIds(staffIds);
        
        var metaDataNodeIdToStaffIdsDict = entries.ToDictionary(entry => entry.NodeId,
            entry => (entry.UpdaterStaffId, entry.AuthorStaffId));
        foreach (var metaData in allConfigurationsMetaData)
        {
            var (updaterId, authorId) = metaDataNodeIdToStaffIdsDict[metaData.NodeId];
            metaData.Updater = accessPartyDict[updaterId];
            metaData.Author = accessPartyDict[authorId];
        }
    }
    
    /// <summary>
    /// Always saves through the admin handler; the create and update paths check the privilege
    /// themselves.
    /// </summary>
    public ConfigurationDTO SaveConfiguration(ConfigurationDTO configuration)
        => SaveConfiguration(configuration, ConfigurationHandlerFactory.GetAdminHandler());

    /// <summary>
    /// Validation runs before any write, against the foundation named by the DTO's FoundationId.
    /// </summary>
    private ConfigurationDTO SaveConfiguration(ConfigurationDTO configuration, IConfigurationHandler handler)
    {
        var foundation = FoundationService.GetFoundation(configuration.FoundationId);
        var validator = new ReportConfigurationValidator(configuration, foundation);
        validator.Validate();
        
        // A NodeId of 0 marks a new configuration; any other value updates that node.
        var isNewConfiguration = configuration.NodeId.Equals(0);
        if (isNewConfiguration)
            configuration.NodeId = CreateConfiguration(configuration, handler).NodeId;
        else
            configuration.NodeId = UpdateConfiguration(configuration, handler).NodeId;

        // Runs after the create or update, so a new configuration already carries its assigned
        // NodeId when its access is written.
        ConfigurationAccessService.UpdateConfigurationNodeAccess(configuration);
        
        return GetConfiguration(configuration.NodeId); // A follow-up request to get the updated & saved configuration
    }

    /// <summary>
    /// The privilege check runs before handler.Create. The created node is then read back so the
    /// caller receives its assigned NodeId.
    /// </summary>
    private ConfigurationDTO CreateConfiguration(ConfigurationDTO configuration, IConfigurationHandler handler)
    {
        Logger.Info("Creating configuration");
        if (!IsCPortAdmin) throw new AccessDeniedException("You do not have permission to change report configurations");

        var createdNodeId = handler.Create(configuration);
        var savedConfiguration = GetConfiguration(createdNodeId);
        return savedConfiguration;
    }

    /// <summary>
    /// The caller uses only the NodeId of the DTO the handler returns.
    /// </summary>
    private ConfigurationDTO UpdateConfiguration(ConfigurationDTO configuration, IConfigurationHandler handler)
    {
        Logger.Info("Updating configuration");
        if (!IsCPortAdmin) throw new AccessDeniedException("You do not have permission to change report configurations");
        var updatedConfiguration = handler.Update(configuration);
        
        return updatedConfiguration;
    }

    /// <summary>
    /// Checks the privilege before reading, then passes the full DTO from GetConfiguration to the
    /// admin handler's Delete.
    /// </summary>
    public void DeleteConfiguration(long nodeId)
    {
        Logger.Info("Deleting Configuration");
        if (!IsCPortAdmin) throw new AccessDeniedException("You do not have permission to change report configurations");

        var configuration = GetConfiguration(nodeId);
        ConfigurationHandlerFactory.GetAdminHandler().Delete(configuration);
    }
}
