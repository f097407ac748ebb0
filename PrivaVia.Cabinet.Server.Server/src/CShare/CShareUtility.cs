/*
 * Generates random sharing keys and exposes the names of the mail templates used when publishing.
 */
using System;
using System.Security.Cryptography;

namespace PrivaVia.Cabinet.Server.Server.CShare;

public class CShareUtility
{
    const int cShareKeyLengthInBytes = 20;
    public static string GenerateCShareKey()
    {
        byte[] randomNumber = new byte[cShareKeyLengthInBytes];

        using (var generator = RandomNumberGenerator.Create())
            generator.GetBytes(randomNumber);
        // Twenty random bytes give forty lowercase hex characters once the dashes that
        // BitConverter inserts are removed.
        return BitConverter.ToString(randomNumber).ToLower().Replace("-", "");
    }

    public static string CSharePublishingDocument =>
        "CSharePublishingMailTemplate";

    public static string CSharePublishingUploadLinkTemplate =>
        "CSharePublishingUploadLinkMailTemplate";

    public static string CSharePublishingDownloadLinkTemplate =>
        "CSharePublishingDownloadLinkMailTemplate";

}
