/*
 * Expression type for a reference, wrapping a required IReferenceTypeDefinition. Equality, hashing
 * and ToString all go through that definition's Name.
 */
using PrivaVia.Comparison;
using CuttingEdge.Conditions;
using System;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ReferenceType : ExpressionType, IEquatable<ReferenceType>
    {
        public IReferenceTypeDefinition ReferenceTypeDefinition { get; protected set; }
        public ReferenceType(IReferenceTypeDefinition referenceTypeDefinition) : base(TypeId.Reference)
        {
            Condition.Requires(referenceTypeDefinition, "referenceTypeDefinition").IsNotNull();
            ReferenceTypeDefinition = referenceTypeDefinition;
        }

        public override string ToString()
        {
            // For example, a definition named Customer prints as Reference(Customer).
            return $"{BaseType}({ReferenceTypeDefinition.Name})";
        }

        /// <summary>
        /// This Name comparison is case-sensitive, while ReferenceTypeRepository looks names up
        /// case-insensitively.
        /// </summary>
        public bool Equals(ReferenceType other) => Equals(ReferenceTypeDefinition.Name, other.ReferenceTypeDefinition.Name);

        public override bool Equals(object obj) => this.CastEquals(obj);

        public override int GetHashCode()
        {
            return ReferenceTypeDefinition.Name.GetHashCode();
        }
    }
}
