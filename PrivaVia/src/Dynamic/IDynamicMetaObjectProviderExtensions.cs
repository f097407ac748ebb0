using System.Dynamic;
using System.Linq.Expressions;

namespace PrivaVia.Dynamic;

public static class IDynamicMetaObjectProviderExtensions
{
    /// <summary>
    /// Creates a MetaObject instance on a custom implementation for this meta object provider.
    /// </summary>
    /// <param name="src"></param>
    /// <param name="implementation"></param>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public static DynamicMetaObject DelegateGetMetaObjectTo(
        this IDynamicMetaObjectProvider src,
        IDynamicMetaObjectProvider implementation,
        Expression parameter)
    {
        // The type restriction ties the cached binding to the exact runtime type of src, so an
        // instance of another type is bound again rather than reusing this delegation.
        return new DelegatingMetaObject(
            implementation,
            parameter,
            BindingRestrictions.GetTypeRestriction(parameter, src.GetType()),
            src);
    }
}
