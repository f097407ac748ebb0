/*
 * Enum in the global namespace whose values are implicit, so Never is 0 and DossierEdit 1.
 */
using PrivaVia;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

public enum MatchSenderType
{
    Never,
    DossierEdit,
}
