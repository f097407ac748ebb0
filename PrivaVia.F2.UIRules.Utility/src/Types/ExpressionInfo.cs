/*
 * Carries what type checking learned about one expression: its type, whether it is constant, its
 * source position, and an optional identifier definition.
 */
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ExpressionInfo
    {
        public ExpressionType Type { get; protected set; }
        public bool IsConstantExpr { get; protected set; }
        public PosInfo PosInfo { get; protected set; }
        public IdentifierDefinition Identifier { get; protected set; } // optional identifier, e.g. property name

        public ExpressionInfo(ExpressionType type, bool isConstantExpr, PosInfo posInfo, IdentifierDefinition identifier = null)
        {
            // Only the type is required. The position and identifier are stored without checks.
            Condition.Requires(type, nameof(type)).IsNotNull();
            Type = type;
            IsConstantExpr = isConstantExpr;
            PosInfo = posInfo;
            Identifier = identifier;
        }
    }
}
