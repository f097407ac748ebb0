/*
 * Holds the new-case settings, the set-responsible option and the duplicate title check flag, and
 * compares objects by both.
 */
using System;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs
{
    public class CaseHelpOnNewCaseDTO : IEquatable<CaseHelpOnNewCaseDTO>
    {
        public SetResponsibleOnNewCaseDTO SetResponsible
        {
            get => _setResponsible;
            // Refuses null, so the field holds either its initial instance or one that was
            // supplied.
            set => _setResponsible = value ?? throw new ArgumentNullException(nameof(SetResponsible));
        }

        public bool DuplicateTitleCheckEnabled { get; set; }

        private SetResponsibleOnNewCaseDTO _setResponsible = new SetResponsibleOnNewCaseDTO();

        public bool Equals(CaseHelpOnNewCaseDTO other)
        {
            if (other == null) return false;
            return
                SetResponsible.Equals(other.SetResponsible) &&
                DuplicateTitleCheckEnabled == other.DuplicateTitleCheckEnabled;
        }

        public override bool Equals(object obj)
        {
            if (obj is CaseHelpOnNewCaseDTO other) return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes SetResponsible only, so two objects that differ only in
            // DuplicateTitleCheckEnabled are unequal but share a hash, which is allowed but adds
            // collisions.
            return SetResponsible.GetHashCode();
        }
    }
}
