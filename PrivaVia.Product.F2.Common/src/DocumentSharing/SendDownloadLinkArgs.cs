/*
 * Arguments for sending a download link: LinkType is always DownloadLink and a notify type is
 * selected.
 */
using PrivaVia.Product.F2.Common.CShare;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class SendDownloadLinkArgs : SendLinkArgs
    {
        public SendDownloadLinkNotifyType SelectedNotifyType { get; set; }

        public override LinkTypeEnum LinkType
        {
            get { return LinkTypeEnum.DownloadLink; }
        }
    }
}
