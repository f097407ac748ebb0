// A small replacement for log4net.Ext.Json, written from the project's calls.
using System;
using System.Collections;

namespace log4net.Ext.Json.Util.Env
{
    /// <summary>
    /// Makes the process's environment variables usable in log4net.config: creating one puts each
    /// variable into log4net's global context properties under its own name, so that a pattern
    /// such as %property{COMPUTERNAME} reads it. A property that is already set keeps its value.
    /// </summary>
    public class EnvAccessBasic
    {
        public EnvAccessBasic()
        {
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                var name = (string)variable.Key;
                if (GlobalContext.Properties[name] == null)
                    GlobalContext.Properties[name] = variable.Value;
            }
        }
    }
}
