/*
 * Named trust codes with explicit integer values in three blocks separated by blank lines,
 * 1001–1103, 2000–2104 and 3000–3001; because each value is fixed, reordering members changes
 * nothing, while changing a number changes what a cast to or from int yields.
 */
namespace PrivaVia.Product.F2.Common.Members {
    public enum TrustCodes {
        ON_BEHALF_OF_MINISTER = 1001,
        ON_BEHALF_OF_DEPARTEMENT_HEAD = 1002,
        ADDRESSELISTOWNER = 1003,
        TEAM_ADMIN = 1101,
        TEAM_MEMBER = 1103,

        ADMINISTRATOR = 2000,
        USER_ADMINISTRATOR = 2001,
        TECHNICAL_ADMINISTRATOR = 2002,
        BUSINESS_ADMINISTRATOR = 2003,
        CanAccessGDPRModule = 2100,
        CanDeleteCasesWithoutAccess = 2101,
        CanUseCleaningListsWithExtraAccess = 2102,
        SecretariatApprover = 2103,
        IsUsedForPrivateExternalPartiesDoesntShareWithOthers = 2104,

        DEPARTEMENTHEAD = 3000,
        MINISTER = 3001,
    }
}
