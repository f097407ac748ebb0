/*
 * Read view of RoleUnderAdministratorControl. Besides the stored ids, SQL-derived columns bring in
 * the trust name, the template name and the role's privileges from RolePrivilege as an XML
 * fragment. PrivilegeIds flattens that fragment into a comma-separated string, and ParsePrivileges
 * turns it into enum values, logging and dropping any it cannot parse. ToDTO joins their localized
 * descriptions into a RoleDTO. GetItemName and GetItemId expose the trust name and the trust code
 * id.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using Castle.Core.Internal;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

[Relation("RoleUnderAdministratorControl")]
internal sealed class RichRoleUnderAdministratorControl : IUnderAdministratorControl
{
    private static ILog Logger => LogManager.GetLogger(typeof(RichUnitUnderAdministratorControl));

    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    public int TrustCodeId { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }

    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [trustName] FROM [TrustCode] WHERE [TrustCode].[id] = [TrustCodeId]")]
    public string TrustName { get; private set; }

    public string GetItemName()
    {
        return TrustName;
    }

    public int GetItemId()
    {
        return TrustCodeId;
    }

    public EventLogDTO.EventLogTypes GetRemoveEventLogType()
    {
        return EventLogDTO.EventLogTypes.RemoveRoleUnderAdminstratorControl_ApprovalStarted;
    }

    /// <summary>
    /// With no element name, FOR XML PATH wraps each RolePrivilege row in a row element holding a
    /// PrivilegeType element, so the fragment is a list of sibling elements with no single root.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT (SELECT [PrivilegeType] FROM [RolePrivilege] WHERE [trustId] = TrustCodeId for xml path)")]
    public string PrivilegeIdsAsXml { get; private set; }

    /// <summary>
    /// Recomputed from PrivilegeIdsAsXml on every access and not mapped to any column.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string PrivilegeIds => FromXmlToString(PrivilegeIdsAsXml);

    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalTemplateName { get; private set; }

    private string FromXmlToString(string idsAsXml)
    {
        var result = "";
        // The fragment has no single root, so it is wrapped in rows before parsing; a null
        // fragment concatenates to an empty rows element, which gives an empty result.
        var xmlToParse = "<rows>" + idsAsXml + "</rows>";

        var el = XElement.Parse(xmlToParse);
        if (el.HasElements)
            foreach (var el1 in el.Elements())
            {
                // Only the first child of each row is read, and rows without a child or with an
                // empty value are skipped; for example, two rows holding 3 and 7 give "3,7".
                var el2 = el1.Elements().FirstOrDefault();
                if (el2 == null) continue;

                if (el2.Value.IsNullOrEmpty())
                    continue;

                // A comma is added only before the second and each later value, so the string
                // never starts or ends with one.
                if (!result.IsNullOrEmpty()) result += ",";
                result += el2.Value;
            }

        return result;
    }


    [Obsolete("For GenericHandler only!")]
    public RichRoleUnderAdministratorControl()
    {
    }

    public RoleWithAdministratorApprovalTemplateDTO ToDTO()
    {
        // The localized descriptions of the parsed privileges are joined with a comma and a space,
        // and unparsable entries are already left out.
        return new RoleWithAdministratorApprovalTemplateDTO(Id,
            new RoleDTO(TrustCodeId, TrustName,
                string.Join(", ", ParsePrivileges().Select(p => EnumLocalizer.GetEnumDescription(typeof(PrivilegeTypeType), p, true)))),
            new AdministratorApprovalTemplateDTO(ApprovalProcessTemplateId, ApprovalTemplateName));
    }

    private List<PrivilegeTypeType> ParsePrivileges()
    {
        // A null, empty or whitespace string gives an empty list instead of parsing a single empty
        // token.
        if (string.IsNullOrWhiteSpace(PrivilegeIds)) return new List<PrivilegeTypeType>();

        var tempPrivileges = PrivilegeIds.Split(',');
        var privilegeTypes = new List<PrivilegeTypeType>(tempPrivileges.Length);

        foreach (var privilegeName in tempPrivileges)
        {
            // A token that fails to parse is logged as a warning and left out, so the list can be
            // shorter than the number of tokens.
            var privilegeType = Enum<PrivilegeTypeType>.ParseNullable(privilegeName);
            if (!privilegeType.HasValue)
                Logger.Warn($"Could not parse value '{privilegeName}' as PrivilegeTypeType");
            else
                privilegeTypes.Add(privilegeType.Value);
        }

        return privilegeTypes;
    }
}
