/*
 * Exposes declared variables as a member-access type. Each member name is looked up in the
 * identifier lookup's variable map, and its type is the declared variable's type. IsImported is
 * stored for callers and plays no part in member lookup.
 */
using System;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types
{
    public class F2ScriptVariablesType : Utility.Types.ExpressionType, ITypeMemberAccess
    {
        public IIdentifierDeclarationLookup Identifiers { get; }
        public bool IsImported { get; }

        public F2ScriptVariablesType(IIdentifierDeclarationLookup identifiers, bool isImported) : base(TypeId.Reference)
        {
            Identifiers = identifiers;
            IsImported = isImported;
        }

        public string Name => "Variables";

        public bool MemberAccessible(string member)
        {
            return Identifiers.VariableMap.ContainsKey(member);
        }

        public ExpressionType MemberType(string member)
        {
            // An unknown name throws from the map's indexer; MemberAccessible checks the same map
            // first.
            return Identifiers.VariableMap[member].Type;
        }
    }
}
