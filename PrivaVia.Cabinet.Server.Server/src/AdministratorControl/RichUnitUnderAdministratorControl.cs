/*
 * Reads rows of UnitUnderAdministratorControl together with subquery values: the unit's title, the
 * titles along its organization path, and the template name. UnitLocation turns the path
 * subquery's XML fragment into a slash-separated string through FromXmlToString. ToDTO packs the
 * link id, the unit and the template into one DTO. Through IUnderAdministratorControl the class
 * reports the unit's document id and title as item id and name, plus the event log type used when
 * approval of a removal starts.
 */
#region

using System;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Utility;
using Castle.Core.Internal;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

/// <summary>
/// Read-side view of UnitUnderAdministratorControl with the unit title, its location path and the
/// template name.
/// </summary>
[Relation("UnitUnderAdministratorControl")]
internal sealed class RichUnitUnderAdministratorControl : IUnderAdministratorControl
{
    /// <summary>
    /// Link row key, passed as the first argument of the DTO built in ToDTO.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public int Id { get; private set; }

    /// <summary>
    /// Serves as the item id and as the argument to PathToOrganization in the location subquery.
    /// </summary>
    public int UnitDocId { get; private set; }

    public long ApprovalProcessTemplateId { get; private set; }

    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [docTitle] FROM [Doc] WHERE [id] = [UnitDocId]")]
    public string UnitName { get; private set; }

    public string GetItemName()
    {
        return UnitName;
    }

    public int GetItemId()
    {
        return UnitDocId;
    }

    public EventLogDTO.EventLogTypes GetRemoveEventLogType()
    {
        return EventLogDTO.EventLogTypes.RemoveUnitUnderAdminstratorControl_ApprovalStarted;
    }


    /// <summary>
    /// Recomputed by parsing the XML on every access; Ignored keeps it out of the column mapping.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string UnitLocation => FromXmlToString(UnitLocationAsXml);

    /// <summary>
    /// Order of titles follows what the subquery returns; the SQL sets no ORDER BY.
    /// </summary>
    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT docTitle FROM [Organization] WHERE [OrganizationId] IN(SELECT[id] FROM PathToOrganization(UnitDocId)) for xml path")]
    public string UnitLocationAsXml { get; private set; }

    [Mapping(Field.Derived, IgnoreForUpdate = true,
        Sql = "SELECT [Name] FROM [ApprovalProcessTemplate] WHERE [Id] = [ApprovalProcessTemplateId]")]
    public string ApprovalTemplateName { get; private set; }

    /// <summary>
    /// Example:
    /// &lt;row&gt;&lt;docTitle&gt;A&lt;/docTitle&gt;&lt;/row&gt;&lt;row&gt;&lt;docTitle&gt;B&lt;/docTitle&gt;&lt;/row&gt;
    /// gives "A/B".
    /// </summary>
    private string FromXmlToString(string locationsAsXml)
    {
        var result = "";

        // Wrapped in a root element because FOR XML PATH yields several sibling rows; null input
        // gives an empty location.
        var xmlToParse = "<rows>" + locationsAsXml + "</rows>";

        // XElement.Parse throws if the fragment is not well-formed XML.
        var el = System.Xml.Linq.XElement.Parse(xmlToParse);
        if (el.HasElements)
            foreach (var el1 in el.Elements())
            {
                // Only the first child of each row is read; rows with no child or an empty title
                // are skipped, so no empty segments appear.
                var el2 = el1.Elements().FirstOrDefault();
                if (el2 == null) continue;

                if (el2.Value.IsNullOrEmpty())
                    continue;

                // The slash goes before every value except the first, so the result has no leading
                // or trailing separator.
                if (!result.IsNullOrEmpty()) result += "/";
                result += el2.Value;
            }

        return result;
    }


    [Obsolete("For GenericHandler only!")]
    public RichUnitUnderAdministratorControl()
    {
    }

    /// <summary>
    /// Reading UnitLocation here parses the XML again on each call.
    /// </summary>
    public UnitWithAdministratorApprovalTemplateDTO ToDTO()
    {
        return new UnitWithAdministratorApprovalTemplateDTO(Id, new UnitDTO(UnitDocId, UnitName, UnitLocation),
            new AdministratorApprovalTemplateDTO(ApprovalProcessTemplateId, ApprovalTemplateName));
    }
}
