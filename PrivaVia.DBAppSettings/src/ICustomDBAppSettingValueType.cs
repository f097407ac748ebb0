/*
 * Lets a custom value type produce its DTO form.
 */
using PrivaVia.DBAppSettings.DTOs;

namespace PrivaVia.DBAppSettings
{
    public interface ICustomDBAppSettingValueType
    {
        ICustomDBAppSettingDTO ToDTO();
    }
}
