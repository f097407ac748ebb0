using System.Reflection;

namespace PrivaVia.Reflection
{
  /// <summary>
  /// Helpful extensions for objects and reflection
  /// </summary>
  public static class ObjectExtensions
  {
    /// <summary>
    /// Reflects the properties of an object with certain binding BindingFlags.
    /// An example:
    /// <code>
    /// this.ReflectProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
    /// </code>
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="bindingFlags"></param>
    /// <returns></returns>
    public static PropertyInfo[] ReflectProperties(this object obj, BindingFlags bindingFlags)
    {
      // A null object gives an empty array, so callers can iterate the result without a null
      // check.
      if (obj == null)
        return new PropertyInfo[] { };

      // The runtime type is used, so properties of a derived type are included even when the
      // variable is typed as a base.
      return obj
        .GetType()
        .GetProperties(bindingFlags);
    }
  }
}
