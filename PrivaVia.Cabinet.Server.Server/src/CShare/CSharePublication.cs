/*
 * Holds one share publication of a dossier: whether it is a download or upload link, its active
 * window, the notify type stored as a byte, and who shared it and when. The two args constructors
 * copy dossier, dates and selected notify type from the download or upload request, and only the
 * upload one sets IsUpload. SetSharedBy records the sharer and time after construction.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DocumentSharing;

namespace PrivaVia.Cabinet.Server.Server.CShare
{
    [Relation(nameof(CSharePublication))]
    public class CSharePublication
    {
        [Mapping(Field = Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; private set; }

        public bool IsUpload { get; private set; }
        public long DossierNodeId { get; private set; }
        public DateTime? ActiveFrom { get; private set; }
        public DateTime? ActiveTo { get; private set; }
        public long? XmlStructureDocumentNodeId { get; set; }
        /// <summary>
        /// Holds the numeric value of either SendDownloadLinkNotifyType or
        /// SendUploadLinkNotifyType; IsUpload tells which enum it came from.
        /// </summary>
        public byte NotifyType { get; private set; }
        public bool ExpirationNotificationSent { get; set; }
        public int? SharedByStaffId { get; private set; }
        public DateTime? SharedDateTime { get; private set; }

        public CSharePublication() { }

        public CSharePublication(SendDownloadLinkArgs args)
            : this(args.DossierNodeId, args.FromDate, args.ToDate, notifyType: (byte)args.SelectedNotifyType)
        {
        }

        public CSharePublication(SendUploadLinkArgs args)
            : this(args.DossierNodeId, args.FromDate, args.ToDate, notifyType: (byte)args.SelectedNotifyType, isUpload: true)
        {
        }

        public CSharePublication(
            long dossierNodeId,
            DateTime? activeFrom,
            DateTime? activeTo,
            long? xmlStructureDocumentNodeId = null,
            byte notifyType = (byte)SendDownloadLinkNotifyType.WhenDocumentIsDownloadedOrTimeIsUp,
            bool isUpload = false)
        {
            DossierNodeId = dossierNodeId;
            ActiveFrom = activeFrom;
            ActiveTo = activeTo;
            XmlStructureDocumentNodeId = xmlStructureDocumentNodeId;
            NotifyType = notifyType;
            IsUpload = isUpload;
        }

        public void SetSharedBy(int staffId, DateTime sharedDateTime)
        {
            SharedByStaffId = staffId;
            SharedDateTime = sharedDateTime;
        }
    }
}
