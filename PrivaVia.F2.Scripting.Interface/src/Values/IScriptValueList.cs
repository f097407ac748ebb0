/*
 * List form of script values. The base result exposes originals as objects, new items typed,
 * IsDirty and ClearExisting. A derived interface retypes Orig, and IScriptValueList adds Add and
 * Clear.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Scripting.Interface.Values
{
    public interface IScriptValueListResult<out TNew>
    {
        bool IsDirty { get; }
        IReadOnlyCollection<object>? Orig { get; }
        IReadOnlyCollection<TNew>? New { get; }
        bool ClearExisting { get; }
    }

    public interface IScriptValueListWithTypedOrigResult<out TOrig, out TNew>: IScriptValueListResult<TNew>
    {
        new IReadOnlyCollection<TOrig>? Orig { get; }
    }

    public interface IScriptValueList<TOrig, TNew> : IScriptValueListWithTypedOrigResult<TOrig, TNew>, IScriptValueListResult<TNew>
    {
        void Add(TNew t);
        void Clear();
    }
}
