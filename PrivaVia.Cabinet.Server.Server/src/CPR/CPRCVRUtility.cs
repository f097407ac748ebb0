/*
 * Validates CPR/CVR number strings against a regular expression taken from app settings. The
 * static constructor loads the pattern and a localized title for it. Assigning CprCvrFormat
 * rebuilds the compiled regex, so the pattern and the regex stay in step, and a null format clears
 * the regex. The two checks differ on null: one accepts it, while the other rejects it and also
 * requires a minimum length read from the shared settings service at call time.
 */
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System.Text.RegularExpressions;

namespace PrivaVia.Cabinet.Server.Server.CPR;

public static class CPRCVRUtility
{
    private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

    private static string _cprCvrFormat;

    public static string CprCvrFormat
    {
        get => _cprCvrFormat;
        set
        {
            _cprCvrFormat = value;
            if (_cprCvrFormat != null)
                CprCvrRegex = new Regex(_cprCvrFormat);
            else
                CprCvrRegex = null;
        }
    }

    public static string CprCvrFormatTitle
    {
        get;
        set;
    }

    private static Regex CprCvrRegex
    {
        get;
        set;
    }

    static CPRCVRUtility()
    {
        // Going through the setter builds the regex once, when the class is first used.
        CprCvrFormat = CPRAppSettings.Format;
        CprCvrFormatTitle = _(FileLocalizer.UnEscapeStr(CPRAppSettings.FormatTitle));
    }

    public static bool IsValidCprNumber(string cprNumber)
    {
        if (cprNumber != null)
        {
            return CprCvrRegex.IsMatch(cprNumber);
        }
        // A null number counts as valid here, whereas the length-checked variant below returns
        // false for it.
        return true;
    }

    /// <summary>
    ///   Without a value, the first operand will return false.
    ///
    ///   This method checks if the string is correct format and that it has the required length.
    /// </summary>
    /// <param name="cprNumber"></param>
    /// <returns></returns>
    public static bool IsValidCprNumberWithNullAndLengthCheck(string cprNumber)
    {
        if (cprNumber != null)
        {
            ISharedSettingsService sharedSettingsService = PrivaVia.Castle.ObjectContainer.Instance.Resolve<ISharedSettingsService>();
            // Both conditions must hold, and the length test runs first. For example, with a
            // minimum of 10, a 9-character string fails without the regex being tried.
            return (cprNumber.Length >= sharedSettingsService.CPRMinimumStringLength
            && CprCvrRegex.IsMatch(cprNumber));
        }

        return false;
    }
}
