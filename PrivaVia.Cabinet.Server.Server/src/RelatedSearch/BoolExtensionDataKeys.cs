/*
 * Ten bool extension data keys: Bool01 to Bool05 are 0 to 4, and CaseBool01 to CaseBool05 are 5 to
 * 9.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum BoolExtensionDataKeys
    {
        Bool01,
        Bool02,
        Bool03,
        Bool04,
        Bool05,

        CaseBool01,
        CaseBool02,
        CaseBool03,
        CaseBool04,
        CaseBool05
    }
}
