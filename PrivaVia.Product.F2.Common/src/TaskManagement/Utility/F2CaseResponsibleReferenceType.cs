/*
 * A reference-type value for a case's responsible, exposing Name and Unit through a member
 * dictionary.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility
{
    /// <summary>
    /// A case's responsible with the members Name and Unit. AccessMember throws for any other name.
    /// </summary>
    public class F2CaseResponsibleReferenceType : ReferenceType, IValueMemberAccess, IValue
    {
        public IReadOnlyDictionary<string, object> Members { get; protected set; }
        /// <summary>
        /// Both Type properties throw when read, so callers must not ask this value for its type.
        /// </summary>
        public ITypeMemberAccess Type => throw new NotImplementedException();
        ExpressionType IValue.Type => throw new NotImplementedException();

        /// <summary>
        /// Unknown names make the dictionary indexer throw KeyNotFoundException. An instance from
        /// the parameterless constructor has no Members, so any access throws
        /// NullReferenceException.
        /// </summary>
        public object AccessMember(string member) => Members[member];

        public F2CaseResponsibleReferenceType(string name, string unit) : base(new ResponsibleReferenceTypeDefinition())
        {
            Members = new Dictionary<string, object>
            {
                { "Name", name },
                { "Unit", unit }
            };
        }

        public F2CaseResponsibleReferenceType() : base(new ResponsibleReferenceTypeDefinition()) { }

        public override string ToString()
        {
            // Returns the type definition's name, not the responsible's Name member.
            return ReferenceTypeDefinition.Name;
        }
    }
}
