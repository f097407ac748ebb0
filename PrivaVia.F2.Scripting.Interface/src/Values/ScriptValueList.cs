/*
 * Builds and implements script value lists. ToScriptList snapshots a sequence into a strict list,
 * OptionalValueToScriptList wraps one optional value, and Lazy defers loading originals until Orig
 * is first read. Both classes start with New null: Add creates New on demand and sets IsDirty,
 * while Clear empties New and sets ClearExisting and IsDirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Collections;

namespace PrivaVia.F2.Scripting.Interface.Values
{
    public static class ScriptValueList {
        public static IScriptValueList<TOrig, TNew> ToScriptList<TOrig, TNew>(this IEnumerable<TOrig> src) {
            // ToList copies the source once, so later changes to it are not seen.
            return new ScriptValueListStrict<TOrig, TNew>(src.ToList());
        }

        public static IScriptValueList<TOrig, TNew> OptionalValueToScriptList<TOrig, TNew>(this TOrig t) {
            // Binds to the single-TOrig constructor: null gives an empty Orig, and any other value
            // gives a one-item Orig.
            return new ScriptValueListStrict<TOrig, TNew>(t);
        }
        public static IScriptValueList<TOrig, TNew> Lazy<TOrig, TNew>(Func<IReadOnlyCollection<TOrig>> origFactory) => new ScriptValueListLazy<TOrig, TNew>(origFactory);
    }

    public class ScriptValueListLazy<TOrig, TNew> : IScriptValueList<TOrig, TNew>
    {
        public bool IsDirty { get; set; }
        /// <summary>
        /// Null once loaded. Null passed to the constructor, or assigned before the first read,
        /// leaves Orig null without calling any factory.
        /// </summary>
        public Func<IReadOnlyCollection<TOrig>>? OrigFactory { get; set; }
        private IReadOnlyCollection<TOrig>? _orig;
        public IReadOnlyCollection<TOrig>? Orig
        {
            get
            {
                TryInitializeList();
                return _orig;
            }
        }
        /// <summary>
        /// Exposes originals as objects; the null-conditional keeps a null Orig null.
        /// </summary>
        IReadOnlyCollection<object>? IScriptValueListResult<TNew>.Orig => Orig?.ValueTransform<TOrig, object>(tn => tn);
        public List<TNew>? New { get; set; }
        IReadOnlyCollection<TNew>? IScriptValueListResult<TNew>.New => New;
        public bool ClearExisting { get; set; }

        public ScriptValueListLazy(Func<IReadOnlyCollection<TOrig>>? origFactory)
        {
            OrigFactory = origFactory;
            IsDirty = false;
            ClearExisting = false;
        }
        public void Add(TNew value)
        {
            if (New == null) New = new List<TNew>();
            New.Add(value);
            IsDirty = true;
        }

        /// <summary>
        /// New?. skips a list that was never added to; ClearExisting is still set and stays set
        /// after later Add calls.
        /// </summary>
        public void Clear()
        {
            New?.Clear();
            IsDirty = true;
            ClearExisting = true;
        }

        private bool ListInitialized() => OrigFactory == null;

        private void InitializeList()
        {
            // If the factory throws, OrigFactory stays set and the next read of Orig tries again.
            _orig = OrigFactory();
            OrigFactory = null;
        }

        private void TryInitializeList()
        {
            if (!ListInitialized()) InitializeList();
        }
    }

    public class ScriptValueListStrict<TOrig, TNew> : IScriptValueList<TOrig, TNew>
    {
        public bool IsDirty { get; set; }
        public IReadOnlyCollection<TOrig>? Orig { get; set; }
        IReadOnlyCollection<object>? IScriptValueListResult<TNew>.Orig => Orig?.ValueTransform<TOrig, object>(tn => tn);
        public List<TNew>? New { get; set; }
        IReadOnlyCollection<TNew>? IScriptValueListResult<TNew>.New => New;
        public bool ClearExisting { get; set; }

        public ScriptValueListStrict(IReadOnlyCollection<TOrig>? orig)
        {
            this.Orig = orig;
        }

        /// <summary>
        /// Leaves Orig null, unlike passing null to the single-value constructor, which gives an
        /// empty collection.
        /// </summary>
        public ScriptValueListStrict() {
        }

        public ScriptValueListStrict(TOrig? orig) : this(SingletonToCollection(orig)) {
        }

        /// <summary>
        /// Null yields zero items rather than one null item; x yields [x].
        /// </summary>
        private static IReadOnlyCollection<TOrig?> SingletonToCollection(TOrig? t) => t is null ? new TOrig?[] {} : new TOrig?[] {t};
        public void Add(TNew t)
        {
            if (New == null) New = new List<TNew>();
            New.Add(t);
            IsDirty = true;
        }

        public void Clear()
        {
            New?.Clear();
            ClearExisting = true;
            IsDirty = true;
        }
    }
}
