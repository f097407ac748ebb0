/*
 * Each operator is one shared instance created once, so the Is* checks compare references and
 * ToString gives the property's name, for example UMinus, not the source symbol.
 */
namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// The prefix operators: '!' (NOT), '-' and '+'.
    /// </summary>
    public sealed class UnaryOperator
    {
        private readonly string name;

        private UnaryOperator(string name) => this.name = name;

        public static UnaryOperator Not { get; } = new UnaryOperator(nameof(Not));
        public static UnaryOperator UPlus { get; } = new UnaryOperator(nameof(UPlus));
        public static UnaryOperator UMinus { get; } = new UnaryOperator(nameof(UMinus));

        public bool IsNot => this == Not;
        public bool IsUPlus => this == UPlus;
        public bool IsUMinus => this == UMinus;

        public override string ToString() => name;
    }
}
