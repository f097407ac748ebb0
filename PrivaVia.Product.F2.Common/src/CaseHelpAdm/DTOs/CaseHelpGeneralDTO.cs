/*
 * Holds the general case-help setting, whether new dossiers start with case help on, and compares
 * by that single flag.
 */
using PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features;
using System;

namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs
{
    public class CaseHelpGeneralDTO: IEquatable<CaseHelpGeneralDTO>
    {
        public bool NewDossiersHaveCaseHelpEnabled { get; set; }

        public bool Equals(CaseHelpGeneralDTO other)
        {
            if (other == null) return false;
            return
                NewDossiersHaveCaseHelpEnabled == other.NewDossiersHaveCaseHelpEnabled;
        }

        public override bool Equals(object obj)
        {
            if (obj is CaseHelpGeneralDTO other) return Equals(other);
            return false;
        }

        public override int GetHashCode()
        {
            // Matches Equals exactly, as both use only this flag.
            return NewDossiersHaveCaseHelpEnabled.GetHashCode();
        }
    }
}
