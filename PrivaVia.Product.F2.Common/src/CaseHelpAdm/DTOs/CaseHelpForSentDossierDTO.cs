/*
 * Groups three feature settings for a sent dossier, none of them ever null, and compares them by
 * value. Equals and GetHashCode both defer to the three parts, so they agree only as far as each
 * part's own Equals and GetHashCode agree.
 */
using System;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs
{
    public class CaseHelpForSentDossierDTO : IEquatable<CaseHelpForSentDossierDTO>
    {
        public ArchiveDTO Archive
        {
            get => _archive;
            // Refusing null here is what lets Equals and GetHashCode call members on each part
            // with no null checks.
            set => _archive = value ?? throw new ArgumentNullException(nameof(Archive));
        }

        public SuggestAssignToCaseDTO SuggestAssignToCase
        {
            get => _suggestAssignToCase;
            set => _suggestAssignToCase = value ?? throw new ArgumentNullException(nameof(SuggestAssignToCase));
        }

        public ExpandAccessTypeDTO ExpandAccessType
        {
            get => _expandAccessType;
            set => _expandAccessType = value ?? throw new ArgumentNullException(nameof(ExpandAccessType));
        }

        /// <summary>
        /// Starting each field with a new instance means a freshly built object already meets the
        /// non-null rule.
        /// </summary>
        private ArchiveDTO _archive = new ArchiveDTO();
        private SuggestAssignToCaseDTO _suggestAssignToCase = new SuggestAssignToCaseDTO();
        private ExpandAccessTypeDTO _expandAccessType = new ExpandAccessTypeDTO();

        public bool Equals(CaseHelpForSentDossierDTO other)
        {
            if (other == null) return false;
            // Stops at the first part that differs, checking in the order Archive,
            // SuggestAssignToCase, ExpandAccessType.
            return
                Archive.Equals(other.Archive) &&
                SuggestAssignToCase.Equals(other.SuggestAssignToCase) &&
                ExpandAccessType.Equals(other.ExpandAccessType);
        }

        public override bool Equals(object obj)
        {
            // Null and objects of any other type give false.
            if (obj is CaseHelpForSentDossierDTO other) return Equals(other);
            return false;
        }

        /// <summary>
        /// Follows the same string-of-hashes scheme as the parent settings, so the value only holds
        /// within one process.
        /// </summary>
        public override int GetHashCode()
        {
            // The line breaks and underscores keep neighbouring hashes apart, so part hashes 1 and
            // 23 build a different string from 12 and 3.
            var str =
$@"
{Archive.GetHashCode()}
_{SuggestAssignToCase.GetHashCode()}
_{ExpandAccessType.GetHashCode()}"
;
            return str.GetHashCode();
        }
    }
}
