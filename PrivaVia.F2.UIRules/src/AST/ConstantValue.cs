/*
 * Holds a literal as one of five nested sealed kinds under an abstract base, each keeping its
 * value in Item. The constructors are internal, so code outside the assembly creates values only
 * through the New* factories. Inside this class the names Double, Decimal and String refer to the
 * nested kinds, which is why the System types are written with the keywords double, decimal and
 * string.
 */
namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// A literal of the rules language, as the parser reads it.
    /// </summary>
    public abstract class ConstantValue
    {
        /// <summary>
        /// Each flag tests the runtime kind, and exactly one is true for any value.
        /// </summary>
        public bool IsBool => this is Bool;
        public bool IsLong => this is Long;
        public bool IsDouble => this is Double;
        public bool IsDecimal => this is Decimal;
        public bool IsString => this is String;

        public static ConstantValue NewBool(bool item) => new Bool(item);
        public static ConstantValue NewLong(long item) => new Long(item);
        public static ConstantValue NewDouble(double item) => new Double(item);
        public static ConstantValue NewDecimal(decimal item) => new Decimal(item);
        public static ConstantValue NewString(string item) => new String(item);

        public sealed class Bool : ConstantValue
        {
            internal Bool(bool item) => Item = item;
            public bool Item { get; }
            /// <summary>
            /// Prefixes the value with its kind, for example NewBool(true) prints "Bool True".
            /// </summary>
            public override string ToString() => "Bool " + Item;
        }

        public sealed class Long : ConstantValue
        {
            internal Long(long item) => Item = item;
            public long Item { get; }
            public override string ToString() => "Long " + Item;
        }

        public sealed class Double : ConstantValue
        {
            internal Double(double item) => Item = item;
            public double Item { get; }
            /// <summary>
            /// The number is formatted with the current culture, so 1.5 can print as "Double 1,5"
            /// under a culture that uses a decimal comma.
            /// </summary>
            public override string ToString() => "Double " + Item;
        }

        public sealed class Decimal : ConstantValue
        {
            internal Decimal(decimal item) => Item = item;
            public decimal Item { get; }
            public override string ToString() => "Decimal " + Item;
        }

        public sealed class String : ConstantValue
        {
            internal String(string item) => Item = item;
            public string Item { get; }
            /// <summary>
            /// Wraps the text in quotes, for example NewString("ab") prints String "ab".
            /// </summary>
            public override string ToString() => "String \"" + Item + "\"";
        }
    }
}
