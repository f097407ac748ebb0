/*
 * Arguments for sending an upload link: LinkType is always UploadLink and a notify type is
 * selected.
 */
using PrivaVia.Product.F2.Common.CShare;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendUploadLinkArgs : SendLinkArgs
    {
        public SendUploadLinkNotifyType SelectedNotifyType { get; set; }

        public override LinkTypeEnum LinkType
        {
            get { return LinkTypeEnum.UploadLink; }
        }
    }
}
