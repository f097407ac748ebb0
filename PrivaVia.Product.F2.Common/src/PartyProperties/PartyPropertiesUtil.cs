/*
 * Supplies the suffix that field DTOs append to their label and description keys.
 */
namespace PrivaVia.Product.F2.Common.PartyProperties;

public class PartyPropertiesUtil
{
    public static string TranslationPostFix => "#PartyProperties";
}
