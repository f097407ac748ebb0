/*
 * Defines the infix operators as a fixed set of singleton objects instead of an enum. The private
 * constructor means the thirteen static properties are the only instances there can be. Because of
 * that, every Is* check can compare references.
 */
namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// The infix operators of the rules language.
    /// </summary>
    public sealed class BinaryOperator
    {
        private readonly string name;

        /// <summary>
        /// This is the only constructor, and it is private, so no code outside this class can make
        /// a fourteenth operator or a copy of an existing one.
        /// </summary>
        private BinaryOperator(string name) => this.name = name;

        /// <summary>
        /// Each initializer runs once, so BinaryOperator.Plus always returns the same object. Using
        /// nameof makes the stored name equal the property name.
        /// </summary>
        public static BinaryOperator And { get; } = new BinaryOperator(nameof(And));
        public static BinaryOperator Or { get; } = new BinaryOperator(nameof(Or));
        public static BinaryOperator Equal { get; } = new BinaryOperator(nameof(Equal));
        public static BinaryOperator NotEqual { get; } = new BinaryOperator(nameof(NotEqual));
        public static BinaryOperator Greater { get; } = new BinaryOperator(nameof(Greater));
        public static BinaryOperator GreaterOrEqual { get; } = new BinaryOperator(nameof(GreaterOrEqual));
        public static BinaryOperator Less { get; } = new BinaryOperator(nameof(Less));
        public static BinaryOperator LessOrEqual { get; } = new BinaryOperator(nameof(LessOrEqual));
        public static BinaryOperator Plus { get; } = new BinaryOperator(nameof(Plus));
        public static BinaryOperator Minus { get; } = new BinaryOperator(nameof(Minus));
        public static BinaryOperator Mult { get; } = new BinaryOperator(nameof(Mult));
        public static BinaryOperator Div { get; } = new BinaryOperator(nameof(Div));
        public static BinaryOperator NullCoalesce { get; } = new BinaryOperator(nameof(NullCoalesce));

        /// <summary>
        /// The class does not overload ==, so these are reference comparisons; they hold because
        /// each operator exists exactly once.
        /// </summary>
        public bool IsAnd => this == And;
        public bool IsOr => this == Or;
        public bool IsEqual => this == Equal;
        public bool IsNotEqual => this == NotEqual;
        public bool IsGreater => this == Greater;
        public bool IsGreaterOrEqual => this == GreaterOrEqual;
        public bool IsLess => this == Less;
        public bool IsLessOrEqual => this == LessOrEqual;
        public bool IsPlus => this == Plus;
        public bool IsMinus => this == Minus;
        public bool IsMult => this == Mult;
        public bool IsDiv => this == Div;
        public bool IsNullCoalesce => this == NullCoalesce;

        /// <summary>
        /// Returns the name given at construction, for example "GreaterOrEqual" for GreaterOrEqual.
        /// </summary>
        public override string ToString() => name;
    }
}
