using System.Collections.Generic;

namespace PrivaVia.F2.Scripting.Interface.Lists.Actions
{
    // NOTICE! list() and clearList() has NO result!

    // Append

    public interface IAppendActionResult : IListActionResult
    {
        IReadOnlyDictionary<object, object> Record { get; }
    }
}
