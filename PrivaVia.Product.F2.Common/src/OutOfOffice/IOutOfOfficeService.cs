/*
 * Reads and saves out-of-office settings in two pairs: one for the current user, taking no
 * identity, and one for a unit, taking args.
 */
namespace PrivaVia.Product.F2.Common.OutOfOffice {
    public interface IOutOfOfficeService {
        OutOfOfficeSettingsDTO GetSettingsForCurrentUser();
        void SaveSettingsForCurrentUser(SaveOutOfOfficeSettingsArgs args);
        OutOfOfficeSettingsForUnitDTO GetSettingsForUnit(GetOutOfOfficeSettingsForUnitArgs args);
        void SaveSettingsForUnit(SaveOutOfOfficeSettingsForUnitArgs args);
    }
}
