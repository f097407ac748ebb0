/*
 * Exposes CAI access and licence checks as properties, plus three Validate methods covering
 * general, admin and admin-edit access.
 */
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.CAI;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public interface ICAIAuthenticationService
    {
        bool CanAdminUserEditPrompts { get; }
        bool CanAdminUserUseAI { get; }
        bool CanCurrentUserUseAI { get; }
        bool HasAdminEditLicense { get; }
        bool HasAssistantLicense { get; }
        void ValidateAccessToCAI();

        void ValidateAdminAccessToCAI();

        void ValidateAdminEditAccessToCAI();
    }
}
