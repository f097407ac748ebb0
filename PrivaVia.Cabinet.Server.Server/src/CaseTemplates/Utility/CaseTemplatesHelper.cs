/*
 * Looks up an enum type item by external id for identity reference item types that map to an enum
 * type. Action codes, disposal codes, journal plans and keywords map to their enum type ids. Any
 * other type yields null without a lookup.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.IdentityReferences;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using IdentityReference = PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReference;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.Utility;

public class CaseTemplatesHelper
{
    /// <summary>
    /// The handler is called only for the four mapped types, and its result, possibly null, is
    /// returned as it is.
    /// </summary>
    public static EnumTypeItemInfo GetItemByExternalId(EnumTypeItemInfoHandler enumTypeItemInfoHandler, string externalId, IdentityReferenceItemType type)
    {
        var enumTypeId = ConvertExternalIdTypeToId(type);

        return enumTypeId is null ? null : enumTypeItemInfoHandler.GetItemByExternalId(enumTypeId, externalId, false);
    }

    private static string ConvertExternalIdTypeToId(IdentityReferenceItemType type)
    {
        switch(type)
        {
            case IdentityReferenceItemType.ActionCodes:
                return EnumTypeConstants.ActionCodeEnumTypeId;

            case IdentityReferenceItemType.DisposalCodes:
                return EnumTypeConstants.DisposalCodeEnumTypeId;

            case IdentityReferenceItemType.JournalPlans:
                return EnumTypeConstants.JournalPlanEnumTypeId;

            case IdentityReferenceItemType.Keywords:
                return EnumTypeConstants.KeywordEnumTypeId;
            default:
                return null;
        }
    }    
}
