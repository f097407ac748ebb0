/*
 * Values 0 to 3 in order, the same as PublicDisclosureSortPropertiesMergingArgs.
 */
namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public enum MergingPublicDisclosureSortProperties
    {
        Title,
        DocumentNumber,
        LetterDate,
        F2DossierNumber
    }
}
