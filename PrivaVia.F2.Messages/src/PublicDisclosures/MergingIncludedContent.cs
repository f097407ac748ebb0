/*
 * Keep the order matching IncludedContentMergingArgs; values 0 to 3 follow declaration order.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum MergingIncludedContent
    {
        FullIncludingDocumentsRequisitionsAndEndorsements,
        CaseAndDossiers,
        Case,
        Overview
    }
}
