/*
 * Wraps the set-responsible setting applied on edit, used for both dossier and case editing, and
 * takes its equality and hash from that setting.
 */
using System;
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;

namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs
{
    public class CaseHelpOnEditDTO: IEquatable<CaseHelpOnEditDTO>
    {
        public SetResponsibleOnEditDTO SetResponsible
        {
            get => _setResponsible;
            // Null is refused, so SetResponsible is never null and Equals and GetHashCode can call
            // it directly.
            set => _setResponsible = value ?? throw new ArgumentNullException(nameof(SetResponsible));
        }

        private SetResponsibleOnEditDTO _setResponsible = new SetResponsibleOnEditDTO();

        public bool Equals(CaseHelpOnEditDTO other)
        {
            if (other == null) return false;
            return SetResponsible.Equals(other.SetResponsible);
        }

        public override bool Equals(object obj)
        {
            if (obj is CaseHelpOnEditDTO other) return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            return SetResponsible.GetHashCode();
        }
    }
}
