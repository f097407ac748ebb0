/*
 * Options for public disclosures: how much content is included, sort direction and sort field, and
 * an item's inclusion status. Every label follows the form Name#publicdisclosure, with the member
 * name before the hash.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.PublicDisclosure {
    /// <summary>
    /// Values are explicit, 0 to 3, so reordering members leaves them unchanged.
    /// </summary>
    public enum IncludedContent
    {
        [Description("FullIncludingDocumentsRequisitionsAndEndorsements#publicdisclosure")]
        FullIncludingDocumentsRequisitionsAndEndorsements = 0,
        [Description("CaseAndDossiers#publicdisclosure")]
        CaseAndDossiers = 1,
        [Description("Case#publicdisclosure")]
        Case = 2,
        [Description("Overview#publicdisclosure")]
        Overview = 3
    }

    public enum PublicDisclosureSortDirection
    {
        [Description("Ascending#publicdisclosure")]
        Ascending = 0,
        [Description("Descending#publicdisclosure")]
        Descending = 1
    }

    /// <summary>
    /// Values are implicit, so inserting a member before another shifts its number.
    /// </summary>
    public enum PublicDisclosureSortProperties
    {
        [Description("Title#publicdisclosure")]
        Title,
        [Description("DocumentNumber#publicdisclosure")]
        DocumentNumber,
        [Description("LetterDate#publicdisclosure")]
        LetterDate,
        [Description("F2DossierNumber#publicdisclosure")]
        F2DossierNumber
    }

    public enum InclusionStatusEnum
    {
        [Description("Included#publicdisclosure")]
        Included,
        [Description("PartiallyIncluded#publicdisclosure")]
        PartiallyIncluded,
        [Description("Excluded#publicdisclosure")]
        Excluded
    }
}
