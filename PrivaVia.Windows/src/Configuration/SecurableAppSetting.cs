using System;
using System.Security.Cryptography;
using PrivaVia.Utility;
using PrivaVia.Windows.Utility;

namespace PrivaVia.Windows.Configuration
{
    /// <summary>
    /// A setting whose value may be stored encrypted with WinEncryption.SecureEncrypt (DPAPI, the
    /// current user); a value that does not decrypt is read as it stands.
    /// </summary>
    public class SecurableAppSetting<T> : AppSetting<T, T>
    {
        public SecurableAppSetting(string appSettingKey, T defaultValue = default)
            : base(appSettingKey, x => x, defaultValue)
        {
        }

        protected override string GetAppSettingValue()
        {
            var value = base.GetAppSettingValue();
            if (value == null)
                return null;
            try
            {
                return WinEncryption.SecureDecrypt(value);
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return value;
            }
        }
    }
}
