/*
 * Function type for lambdas, made of an ordered list of parameter types and a required return
 * type, and compared structurally.
 */
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class LambdaType : ExpressionType, IEquatable<LambdaType>
    {
        public IReadOnlyList<ExpressionType> ParameterTypes { get; protected set; }
        public ExpressionType ReturnType { get; protected set; }

        public LambdaType(IReadOnlyList<ExpressionType> parameterTypes, ExpressionType returnType) : base(TypeId.Lambda)
        {
            // Only the return type is checked here, and parameterTypes is stored as given.
            Condition.Requires(returnType, "returnType").IsNotNull();
            ParameterTypes = parameterTypes;
            ReturnType = returnType;
        }

        public bool Equals(LambdaType other)
        {
            // Equal when the parameter types match pairwise in order and the return types are
            // equal. For example, (Integer)->Bool differs from (Bool)->Bool.
            return ParameterTypes.SequenceEqual(other.ParameterTypes) && Equals(ReturnType, other.ReturnType);
        }

        public override bool Equals(object obj)
        {
            var other = obj as LambdaType;
            return other != null && Equals(other);
        }
    }
}
