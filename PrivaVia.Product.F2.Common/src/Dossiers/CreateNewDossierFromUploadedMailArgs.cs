using System;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    /// <summary>
    /// Request to create a dossier from an uploaded email file.
    /// </summary>
    public class CreateNewDossierFromUploadedMailArgs
    {
        /// <summary>
        /// The name of the email file. May not be <code>null</code>.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Returned by the <see cref="IWebServerCacheService.UploadFile(byte[],string,bool?)"/>
        /// when uploading the eml file. May not be <code>null</code>.
        /// </summary>
        public byte[] UploadGuid { get; set; }

        /// <summary>
        /// TRUE if the email is from the personal mail box.
        /// </summary>
        public bool IsFromPersonalMailBox { get; set; }

        public SimpleEmail SimpleEmail { get; set; }

        /// <summary>
        /// Default constructor for the serialization.
        /// </summary>
        [Obsolete("Serialization")]
        public CreateNewDossierFromUploadedMailArgs() { }

        /// <summary>
        /// Only FileName and UploadGuid are checked for null; SimpleEmail may be null.
        /// </summary>
        public CreateNewDossierFromUploadedMailArgs(string fileName, byte[] uploadGuid, bool isFromPersonalMailBox, SimpleEmail simpleEmail)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            UploadGuid = uploadGuid ?? throw new ArgumentNullException(nameof(uploadGuid));
            IsFromPersonalMailBox = isFromPersonalMailBox;
            SimpleEmail = simpleEmail;
        }
    }
}
