/*
 * Twenty text keys: Text01 to Text10 are 0 to 9 and CaseText01 to CaseText10 are 10 to 19, so
 * inserting a member shifts every later number.
 */
namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    public enum TextExtensionDataKeys
    {
        Text01,
        Text02,
        Text03,
        Text04,
        Text05,
        Text06,
        Text07,
        Text08,
        Text09,
        Text10,

        CaseText01,
        CaseText02,
        CaseText03,
        CaseText04,
        CaseText05,
        CaseText06,
        CaseText07,
        CaseText08,
        CaseText09,
        CaseText10
    }
}
