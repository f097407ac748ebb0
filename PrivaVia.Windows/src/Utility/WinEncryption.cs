/*
 * Encrypts strings with Windows DPAPI bound to the current user account and returns Base64 text,
 * and reverses that. Decryption only works under the same user, because both methods use the same
 * scope and no extra entropy.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Security.Cryptography;

namespace PrivaVia.Windows.Utility
{
public static class WinEncryption
{
    public static string SecureEncrypt(string plainText)
    {
        DataProtectionScope scope = DataProtectionScope.CurrentUser;
        byte[] buffer = Encoding.Default.GetBytes(plainText);
        byte[] encBuffer = ProtectedData.Protect(buffer, null, scope);
        return Convert.ToBase64String(encBuffer);
    }

    public static string SecureDecrypt(string encrypted)
    {
        DataProtectionScope scope = DataProtectionScope.CurrentUser;
        // Input that is not Base64 throws here, and data protected for another user throws at
        // Unprotect; neither method catches these.
        byte[] encBuffer = Convert.FromBase64String(encrypted);
        byte[] dataBuffer = ProtectedData.Unprotect(encBuffer, null, scope);
        return Encoding.Default.GetString(dataBuffer);
    }
}
}
