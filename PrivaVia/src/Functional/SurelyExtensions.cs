/*
 * Wraps a class-typed value in a Surely through its constructor.
 */
namespace PrivaVia.Functional
{
    public static class SurelyExtensions
    {
        public static Surely<T> ToSurely<T>(this T value)
            where T : class
            => new Surely<T>(value);
    }
}
