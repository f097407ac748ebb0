/*
 * Deadline kinds localized through EnumLocalizer, numbered 0 to 5 without gaps;
 * DossierAndCasesDeadline is its own value.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Deadline types.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum DeadlineTypes
    {
        DossierDeadline = 0,
        PersonalLocationDeadline = 1,
        UnitLocationDeadline = 2,
        ReceiverRegistrationDeadline = 3,
        CasesDeadline = 4,
        DossierAndCasesDeadline = 5,
    }
}
