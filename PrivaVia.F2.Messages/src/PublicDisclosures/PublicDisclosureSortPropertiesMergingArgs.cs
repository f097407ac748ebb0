/*
 * Matches the order of MergingPublicDisclosureSortProperties; reordering either would make their
 * values disagree.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum PublicDisclosureSortPropertiesMergingArgs
    {
        Title,
        DocumentNumber,
        LetterDate,
        F2DossierNumber
    }
}
