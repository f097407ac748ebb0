/*
 * Contract for updating one custom DB app setting value and reporting the outcome as a result
 * object.
 */
using PrivaVia.DBAppSettings.Args;

namespace PrivaVia.Cabinet.Server.Server.DBAppSettings
{
    public interface ICustomDBAppSettingValueService
    {
        UpdateCustomDBAppSettingResult UpdateCustomDBAppSettingValue(UpdateCustomDBAppSettingArgs value);
    }
}
