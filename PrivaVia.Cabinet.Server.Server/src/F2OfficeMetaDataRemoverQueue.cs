using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// A job on the office metadata remover queue: the dossier whose attachments are cleaned, and
    /// what to do with the dossier afterwards. ErrorMessage stays null until the job is finished;
    /// then it is empty when the job went well, else it tells what failed.
    /// </summary>
    [Relation("F2OfficeMetaDataRemoverQueue")]
    public class F2OfficeMetaDataRemoverQueue
    {
        [Mapping(Field.PrimaryKey)]
        public int Id { get; set; }
        public long DossierNodeId { get; set; }
        public int StaffId { get; set; }
        public int OrganizationId { get; set; }
        public bool SendDossierAfterMetaDataRemoved { get; set; }
        public bool CloseDossier { get; set; }
        public DocumentAttachmentFormat DefaultAttachmentFormat { get; set; }
        public string SerializedSendArgs { get; set; }
        public string ErrorMessage { get; set; }
        [Mapping(Field.NullableWithDBDefault)]
        public DateTime? NextAttempt { get; set; }
    }
}
