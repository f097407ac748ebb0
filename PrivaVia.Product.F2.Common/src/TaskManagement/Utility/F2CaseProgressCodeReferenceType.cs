/*
 * The runtime value for a progress code in the rules expressions. It holds Code and Title members
 * keyed by the names from ProgressCodeReferenceTypeDefinition and returns them by name through
 * AccessMember. The parameterless constructor leaves Members null; that instance serves as the
 * member type in F2CaseReferenceTypeDefinition. AccessMember uses the dictionary indexer, so an
 * unknown member name throws KeyNotFoundException.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility
{
    public class F2CaseProgressCodeReferenceType : ReferenceType, IValueMemberAccess, IValue
    {
        public IReadOnlyDictionary<string, object> Members { get; protected set; }
        public ITypeMemberAccess Type => throw new NotImplementedException();
        ExpressionType IValue.Type => throw new NotImplementedException();

        public object AccessMember(string member) => Members[member];

        public F2CaseProgressCodeReferenceType(string code, string title) : base(new ProgressCodeReferenceTypeDefinition())
        {
            Members = new Dictionary<string, object>
            {
                { ProgressCodeReferenceTypeDefinition.CodeString, code},
                { ProgressCodeReferenceTypeDefinition.TitleString, title}
            };
        }

        public F2CaseProgressCodeReferenceType() : base(new ProgressCodeReferenceTypeDefinition()) { }

        public override string ToString()
        {
            return ReferenceTypeDefinition.Name;
        }
    }
}
