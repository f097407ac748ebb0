/*
 * A covariant, read-only value pair with a dirty flag; IScriptValue re-declares New with a setter.
 */
namespace PrivaVia.F2.Scripting.Interface.Values
{
    public interface IScriptValueResult<out T>
    {
        bool IsDirty { get; }
        T Orig { get; }
        T New { get; }
    }

    public interface IScriptValue<T> : IScriptValueResult<T>
    {
        new T New { get; set; }
    }
}
