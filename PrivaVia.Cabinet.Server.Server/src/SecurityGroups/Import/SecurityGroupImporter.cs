/*
 * Runs a security-group import from a file and reports what changed. ImportFromFile checks that
 * the file exists, parses it and hands the definition to SecurityGroupImport with the chosen
 * deactivation mode. PrintSummary builds a text report from the returned result. A short summary
 * goes to the console when requested, while the log gets the summary plus per-change details and
 * full listings of all role types and security groups, with the ones changed in this import marked
 * "(x)". The listings query the current state through the current user, so they show more than the
 * result itself holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.SecurityGroups.ImportSecurityGroupsFromFileArgs;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;

class SecurityGroupImporter
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(SecurityGroupImporter));
    
    EsdhUserInfo CurrentUser =>
        ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
    
    IEsdhOrganizationHandler EsdhOrganizationHandler =>
        ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

    public SecurityGroupImportResult ImportFromFile(string file, DeactivateSecurityGroupsAction deactivateGroups)
    {
        // Checked before parsing, so a wrong path gives a validation error instead of a parser
        // failure.
        if (!File.Exists(file))
            throw new ValidationException("Import-file not found: " + file);
            
        var importParser = new SecurityGroupImportParser();
        var content = importParser.ParseFile(file);
            
        var securityGroupImport = new SecurityGroupImport(content, deactivateGroups);
        return securityGroupImport.RunImport();
    }

    /// <summary>
    /// The console output gets a pointer to the log, and the log gets the full report; dryRun only
    /// adds a notice and commits or rolls back nothing here.
    /// </summary>
    public void PrintSummary(string importFile, SecurityGroupImportResult importResult, bool dryRun, bool useStdOut, DeactivateSecurityGroupsAction deactivateGroups)
    {
        var summary = GetSummary(importFile, importResult, dryRun, deactivateGroups);
        var details = GetDetails(importResult);
        var roleTypeList = GetRoleTypeList(importResult);
        var groupList = GetGroupList(importResult);
        var summaryAndPointerToMore = summary +
                          System.Environment.NewLine + "See the logfile for full report of the changes.";
        var dryRunText = dryRun
            ? "\r\n\r\nPLEASE NOTE: This is a dry-run, so the changes are not committed to the database." +
              "\r\nRun the command again with 'doit' as the last parameter to execute the changes."
            : "";

        if (useStdOut)
            System.Console.WriteLine(summaryAndPointerToMore + dryRunText);
        logger.Info(summary + details + groupList + roleTypeList + dryRunText);
    }

    /// <summary>
    /// Uses CRLF line breaks regardless of platform, while other parts of the report use
    /// Environment.NewLine.
    /// </summary>
    string GetHeading(string heading) => "\r\n" + heading + ":\r\n============================================\r\n";
    
    private string GetSummary(string importFile, SecurityGroupImportResult importResult, bool dryRun, DeactivateSecurityGroupsAction deactivateGroups)
    {
        // Counts come from enumerating each result sequence, and the time is the local time when
        // the report is built.
        return GetHeading("Summary") +
               $@"
Import type: Security Groups
Time: {System.DateTime.Now}
Import file: {importFile}
Deactivate groups: {deactivateGroups}
Dry run: {dryRun}

New groups: {importResult.NewGroups.Count()}
Updated groups: {importResult.UpdatedGroups.Count()}
Deactivated groups: {importResult.DeactivatedGroups.Count()}
New trust codes: {importResult.NewRoleTypes.Count()}
Updated trust codes: {importResult.UpdatedRoleTypes.Count()}
";
    }

    private string GetDetails(SecurityGroupImportResult importResult)
    {
        var newGroups = importResult.NewGroups.Select(g => $"  {g.Name} (syncKey={g.SynchronizationKey})");
        var updatedgroups = importResult.UpdatedGroups.Select(g => $"  {g.Name} (syncKey={g.SynchronizationKey})");
        var deactivatedGroups = importResult.DeactivatedGroups.Select(g => $"  {g.Name} (syncKey={g.SynchronizationKey})");
        var newTrustCodes = importResult.NewRoleTypes.Select(t => $"  {t.Name} (syncKey={t.SynchronizationKey})");
        var updatedTrustCodes = importResult.UpdatedRoleTypes.Select(t => $"  {t.Name} (syncKey={t.SynchronizationKey})");

        // Each section lists one indented line per item, and an empty section leaves a blank line
        // under its caption.
        return GetHeading("Details") +
               $@"
New groups:
{string.Join(System.Environment.NewLine, newGroups)}

Updated groups:
{string.Join(System.Environment.NewLine, updatedgroups)}

Deactivated groups:
{string.Join(System.Environment.NewLine, deactivatedGroups)}

New trust codes:
{string.Join(System.Environment.NewLine, newTrustCodes)}

Updated trust codes:
{string.Join(System.Environment.NewLine, updatedTrustCodes)}

";
    }

    private string GetRoleTypeList(SecurityGroupImportResult importResult)
    {
        var membershipEsdhApi = new MembershipEsdhApi(CurrentUser);
        // Lists every trust code returned with the argument true, not only those in the result,
        // sorted by name.
        var allTrustCodes = membershipEsdhApi.GetTrustCodes(true);

        var sb = new StringBuilder();
        sb.Append(GetHeading("Role types"));
        sb.AppendLine("(x) = Changed in this import").AppendLine();

        var trustCodesModifiedInThisImport = GetTrustCodesModifiedInThisImport(importResult);

        foreach (var trustCode in allTrustCodes.OrderBy(t => t.TrustName))
        {
            // The mark is matched by sync key and ignores case, because the modified set uses a
            // case-insensitive comparer.
            var key = trustCodesModifiedInThisImport.Contains(trustCode.SynchronizationKey)
                ? " (x) |  "
                : "     |  ";
            sb.Append(key).Append(trustCode.TrustName);

            var attributes = TrustCodePropertiesToPrint(trustCode);

            // Adds the sync key and category when they are present; a trust code with neither gets
            // no attributes after its name.
            sb.AppendLine(PrivaVia.StringUtility.Utility.SmartJoinList(" (", ")", ", ", attributes));
        }

        return sb.ToString();
    }
    
    IEnumerable<string> TrustCodePropertiesToPrint(TrustCodeObject trustCode)
    {
        if (!string.IsNullOrWhiteSpace(trustCode.SynchronizationKey)) yield return "syncKey=" + trustCode.SynchronizationKey;
        if (!string.IsNullOrWhiteSpace(trustCode.TrustCategory)) yield return "category=" + trustCode.TrustCategory;
    }

    private HashSet<string> GetTrustCodesModifiedInThisImport(SecurityGroupImportResult importResult)
    {
        var trustCodesModifiedInThisImport =
            new HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);
        // New and updated role types are combined, so either one earns the "(x)" mark.
        importResult.NewRoleTypes.ToList().ForEach(r => trustCodesModifiedInThisImport.Add(r.SynchronizationKey));
        importResult.UpdatedRoleTypes.ToList()
            .ForEach(r => trustCodesModifiedInThisImport.Add(r.SynchronizationKey));
        return trustCodesModifiedInThisImport;
    }

    private string GetGroupList(SecurityGroupImportResult importResult)
    {
        var sb = new StringBuilder();
        sb.Append(GetHeading("Security groups"));
        sb.AppendLine("(x) = Changed in this import").AppendLine();

        var groupsModifiedInThisImport = GetGroupsModifiedInThisImport(importResult);

        // Groups are grouped by authority in the order the search returns them, and each group is
        // expected to have an authority id.
        var groupsByAuthority = GetAllSecurityGroups().GroupBy(g => g.AuthorityId!.Value);
        foreach (var authorityGroups in groupsByAuthority)
        {
            var authorityId = authorityGroups.Key;
            var authority = EsdhOrganizationHandler.GetAuthorityTitle(authorityId);
            sb.Append("  ").AppendLine(authority);
            foreach (var group in authorityGroups.OrderBy(g => g.Name))
            {
                // Matched by document id, the id the result keeps for new, updated and deactivated
                // groups.
                var key = groupsModifiedInThisImport.Contains(group.DocId!.Value)
                    ? " (x) |  "
                    : "     |  ";
                sb.Append(key).Append(group.Name);
                if (!string.IsNullOrWhiteSpace(group.SynchronizationKey))
                    sb.Append($" (syncKey={group.SynchronizationKey})");
                sb.AppendLine();
            }

            sb.AppendLine();
        }

        return sb.ToString();
    }

    private List<EsdhParty> GetAllSecurityGroups()
    {
        var searchArgs = new EsdhPartySearchArguments();
        searchArgs.ResultTypes = EsdhPartySearchArguments.ResultObjectType.AccessGroups;
        // Searches all access groups, not only those the current user is a member of, so the
        // listing covers every authority.
        searchArgs.ReturnOnlySecurityGroupsUserAreMemberOff = false;
        return EsdhPartyHandler.Search(searchArgs, null, CurrentUser);
    }

    private HashSet<int> GetGroupsModifiedInThisImport(SecurityGroupImportResult importResult)
    {
        var groupsModifiedInThisImport = new HashSet<int>();
        // New, updated and deactivated groups all count as changed; a group in more than one list
        // is stored once.
        importResult.NewGroups.ToList().ForEach(r => groupsModifiedInThisImport.Add(r.DocId));
        importResult.UpdatedGroups.ToList().ForEach(r => groupsModifiedInThisImport.Add(r.DocId));
        importResult.DeactivatedGroups.ToList().ForEach(r => groupsModifiedInThisImport.Add(r.DocId));

        return groupsModifiedInThisImport;
    }
}
