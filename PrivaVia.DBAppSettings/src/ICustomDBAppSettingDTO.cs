namespace PrivaVia.DBAppSettings
{
    /// <summary>
    /// Marks the DTO of a custom setting value type; it is serialized as XML by its runtime type.
    /// </summary>
    public interface ICustomDBAppSettingDTO
    {
    }
}
