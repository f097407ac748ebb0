/*
 * Action when a party is missing: show a dialog, create one (outright, on multiple matches, or
 * only if no party exists, otherwise a dialog), raise an error, or register it, optionally
 * fetching newest data or CPR.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum RegisterPartyMissingActionEnum
    {
        ShowDialog,
        Create,
        CreateIfMultipleMatches,
        CreateIfNoPartyOtherwiseShowDialog,
        RaiseError,
        RegisterMissingParty,
        RegisterMissingPartyAndFetchNewestData,
        RegisterMissingPartyAndGetCpr,
    }
}
