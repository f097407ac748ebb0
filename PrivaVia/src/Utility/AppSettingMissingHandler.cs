/*
 * Callback that receives the key of an app setting that was not found.
 */
namespace PrivaVia.Utility
{
   public delegate void AppSettingMissingHandler(string appSettingKey);
}
