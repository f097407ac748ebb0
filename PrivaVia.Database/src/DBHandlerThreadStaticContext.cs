/*
 * Keeps a string-keyed bag of values for each thread, writing straight into that thread's
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Database
{
  public class DBHandlerThreadStaticContext : IDBHandlerContext
  {
    /// <summary>
    /// Starts as null on each new thread until an instance is constructed on that thread.
    /// </summary>
    [ThreadStatic] private static Dictionary<string, object> Context;

    public DBHandlerThreadStaticContext()
    {
      if (Context == null)
        Context = new Dictionary<string, object>();
    }

    public object this[string key]
    {
      get
      {
        object o = null;
        Context.TryGetValue(key, out o);
        return o;
      }
      set
      {
        Context[key] = value;
      }
    }

    public bool ContainsKey(string key) => 
      Context.ContainsKey(key);
  }
}
