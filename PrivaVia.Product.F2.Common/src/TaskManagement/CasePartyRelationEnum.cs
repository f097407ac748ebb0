/*
 * InvolvedParty is the only current value; the Obsolete attribute makes the compiler warn on any
 * new use of PrimaryParty.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum CasePartyRelationEnum
    {
        InvolvedParty,

        [Obsolete("Left here for backwards compatibility when loading old task guides.")]
        PrimaryParty
    }
}
