using PrivaVia.F2;
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.NgDP {
    /// <summary>
    /// Selects whether the main document of a dispatch is the first attachment or a dossier
    /// document.
    /// </summary>
    public enum NgDPMainDocumentType {
        FirstAttachment,
        DossierDocument,
        /// <summary>
        /// The documents are sent as they are, without converting them to PDF.
        /// </summary>
        NgDPAsOriginal
    }

    /// <summary>
    /// The values are fixed at 0 and 1, so the stored number maps directly to not replyable or
    /// replyable.
    /// </summary>
    public enum Replyability
    {
        [Description("IsNotReplyable")]
        IsNotReplyable = 0,
        [Description("IsReplyable")]
        IsReplyable = 1
    }

    /// <summary>
    /// These statuses represent the NgDP Government mail status of a dispatch - they indicate whether it is registered on Digital Despatch and if it's e.g. exempt
    /// </summary>
    public enum PublicRegistrationStatus {
        /// <summary>
        /// NgDP Integration could not determine participant status
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Participant is registered on DigitalMail and can receive emails
        /// </summary>
        REGISTERED,

        /// <summary>
        /// Participant is exempt from recieving digital emails
        /// </summary>
        EXEMPT,
        
        /// <summary>
        /// NgDP Integration could not find participant in its registry and it is therefore impossible to send digital emails to this participant
        /// </summary>
        NOT_FOUND,
        
        /// <summary>
        /// Participant has closed their NgDP Digital Despatch account and can therefore not recieve digital emails
        /// </summary>
        CLOSED,

        /// <summary>
        /// Customer has a non-dk address
        /// </summary>
        NotSupportedByF2
    }

    /// <summary>
    /// This enum represents requested type of postal mail
    /// </summary>
    public enum PostType {
        /// <summary>
        /// No post
        /// </summary>
        None,
        /// <summary>
        /// Company mail (erhvervspost)
        /// </summary>
        CompanyMail,
        /// <summary>
        /// Authority mail (myndighedspost)
        /// </summary>
        AuthorityMail
    }
}
