/*
 * Declares the drive import on/off setting, off by default.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DriveImport
{
  public static class DriveImportAppSettings
  {
    public static readonly AppSetting<bool> DriveImportEnabled = new AppSetting<bool>("DriveImport.Enabled", false);
  }
}
