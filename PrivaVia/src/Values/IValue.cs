/*
 * Read-only value holder; it is covariant in T, so an IValue<string> can be used as an
 * IValue<object>.
 */
namespace PrivaVia.Values
{
   public interface IValue<out T>
   {
      T Value { get; } 
   }
}
