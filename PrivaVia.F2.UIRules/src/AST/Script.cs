using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// A whole script: its statements in source order.
    /// </summary>
    public sealed class Script<T>
    {
        public Script(Statement<T>[] sBody) => this.sBody = sBody;

        public IReadOnlyList<Statement<T>> sBody { get; }
    }
}
