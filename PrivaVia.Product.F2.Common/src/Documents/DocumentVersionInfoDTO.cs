using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;

namespace PrivaVia.Product.F2.Common.Documents
{
    /// <summary>
    /// Contains data about a version of a document.
    /// </summary>
    public class DocumentVersionInfoDTO : ICollectionViewItemIdentifier, IEquatable<DocumentVersionInfoDTO>
    {
        /// <summary>
        /// Date and time of document version creation.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Creator of document version.
        /// </summary>
        public string CreatorName { get; set; }

        /// <summary>
        /// Version number.
        /// </summary>
        public short VersionNumber { get; set; }

        /// <summary>
        /// User who marked that version.
        /// </summary>
        public string RetainByUserName { get; set; }

        /// <summary>
        /// Comment to the version from the field [BCMDocumentVersion.Comment].
        /// </summary>
        public string RetainComment { get; set; }

        /// <summary>
        /// Time when the version was marked.
        /// </summary>
        public DateTime? RetainDateTime { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DocumentVersionInfoDTO()
        {
        }

        /// <summary>
        /// Constructor with specified values to the all properties.
        /// </summary>
        /// <param name="createdDate">Date and time of document version creation.</param>
        /// <param name="creatorName">Creator of document version.</param>
        /// <param name="versionNumber">Version number.</param>
        /// <param name="retainByUserName">User who marked that version.</param>
        /// <param name="retainComment">Comment to the version from the field [BCMDocumentVersion.Comment].</param>
        /// <param name="retainDateTime">Time when the version was marked.</param>
        public DocumentVersionInfoDTO(DateTime createdDate, string creatorName, short versionNumber,
            string retainByUserName, string retainComment, DateTime? retainDateTime)
        {
            CreatedDate = createdDate;
            // Only this constructor rejects a null creator. The parameterless one leaves it null,
            // which Equals and GetHashCode accept.
            CreatorName = creatorName ?? throw new ArgumentNullException(nameof(creatorName));
            VersionNumber = versionNumber;
            RetainByUserName = retainByUserName;
            RetainComment = retainComment;
            RetainDateTime = retainDateTime;
        }

        /// <inheritdoc />
        public int GetIdentifier()
        {
            // The short version number widens to int, so items with the same number share an
            // identifier even when Equals tells them apart.
            return VersionNumber;
        }

        /// <inheritdoc />
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            // An identifier of another type reaches Equals(object), fails the cast and yields
            // false.
            return Equals(obj);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DocumentVersionInfoDTO);
        }

        /// <inheritdoc />
        public bool Equals(DocumentVersionInfoDTO other)
        {
            // Equality covers creation time, creator, version number and retain time only; the
            // retain user and comment are ignored, so versions differing only there compare equal.
            return other != null &&
                   CreatedDate == other.CreatedDate &&
                   CreatorName == other.CreatorName &&
                   VersionNumber == other.VersionNumber &&
                   RetainDateTime == other.RetainDateTime;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash mixes a subset of the fields Equals compares, leaving out the retain time,
            // so equal objects always hash alike. Any field added here must also be compared in
            // Equals.
            var hashCode = -1907175321;
            hashCode = hashCode * -1521134295 + CreatedDate.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CreatorName);
            hashCode = hashCode * -1521134295 + VersionNumber.GetHashCode();
            return hashCode;
        }
    }
}
