/*
 * A reference-kind script type named "PartyReference" with no members; equality depends only on
 * the runtime type, so any two instances, cached or new, compare equal and hash alike.
 */
using System;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
    public class F2ScriptPartyReferenceType : ExpressionType, IType
    {
        public String Name => "PartyReference";

        public F2ScriptPartyReferenceType() : base(TypeId.Reference)
        {
            
        }
		
        public override bool Equals(object obj)
        {
            return obj is F2ScriptPartyReferenceType;
        }

        public override int GetHashCode()
        {
            return typeof(F2ScriptPartyReferenceType).GetHashCode();
        }
    }
}
