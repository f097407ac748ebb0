/*
 * Result of sending a download link, with no fields beyond SendLinkDTO.
 */
namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendDownloadLinkDTO : SendLinkDTO
    {
        
    }
}
