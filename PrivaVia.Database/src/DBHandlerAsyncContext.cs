/*
 * Holds a string-keyed bag of values for each async flow through AsyncLocal; the constructor
 * creates an empty dictionary if the current flow has none yet.
 */
using System.Collections.Generic;
using System.Threading;

namespace PrivaVia.Database
{
  public class DBHandlerAsyncContext : IDBHandlerContext
  {
    public DBHandlerAsyncContext()
    {
      if (context.Value == null)
        context.Value = new Dictionary<string, object>();
    }

    private static readonly AsyncLocal<Dictionary<string, object>> context = new AsyncLocal<Dictionary<string, object>>();

    public object this[string key]
    {
      get
      {
        object r;
        context.Value.TryGetValue(key, out r);
        return r;
      }
      set
      {
        // The dictionary is copied and the copy assigned, so other flows that captured the old
        // dictionary keep seeing their own values.
        var d = new Dictionary<string, object>(context.Value);
        d[key] = value;
        context.Value = d;
      }
    }

    public bool ContainsKey(string key) => 
      context.Value.ContainsKey(key);
  }
}
