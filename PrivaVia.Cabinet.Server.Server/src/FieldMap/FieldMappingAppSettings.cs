/*
 * Declares the app settings for the field mapping directory and its schema subdirectory, each with
 * a default used when unset.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.FieldMap;

public class FieldMappingAppSettings
{
    #region Public Fields

    public static readonly AppSetting<string> Dir = new AppSetting<string>("FieldMappingDir", "FieldMappings");
    public static readonly AppSetting<string> SchemaDir = new AppSetting<string>("FieldMappingSchemaDir", "");

    #endregion Public Fields
}
