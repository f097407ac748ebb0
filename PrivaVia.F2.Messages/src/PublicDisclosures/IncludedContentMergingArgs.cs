/*
 * Same member order as MergingIncludedContent, so their numeric values line up.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum IncludedContentMergingArgs
    {
        FullIncludingDocumentsRequisitionsAndEndorsements,
        CaseAndDossiers,
        Case,
        Overview
    }
}
