/*
 * Type of a method reference under TypeId.Method. It pairs a receiver type with a method
 * definition and stores both without null checks.
 */
using PrivaVia.F2.UIRules.Utility.Methods;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class MethodType : ExpressionType
    {
        public ExpressionType ThisType { get; protected set; }
        public MethodBaseDefinition Method { get; protected set;  }
        public MethodType(ExpressionType thisType, MethodBaseDefinition method) : base(TypeId.Method)
        {
            ThisType = thisType;
            Method = method;
        }

        /// <summary>
        /// Every method type prints as "Method", whatever its receiver or method.
        /// </summary>
        public override string ToString() => "Method";
    }
}
