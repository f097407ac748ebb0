/*
 * Adds a setter to IValue by hiding Value with a read-write property.
 */
namespace PrivaVia.Values
{
   public interface IMutableValue<T>: IValue<T>
   {
      new T Value { get; set; }
   }
}
