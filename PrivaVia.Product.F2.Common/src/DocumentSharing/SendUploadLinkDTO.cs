/*
 * Result of sending an upload link, with no fields beyond SendLinkDTO.
 */
namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendUploadLinkDTO : SendLinkDTO
    {
        
    }
}
