/*
 * Input naming one task guide script to run.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Cases
{
    public class ExecuteTaskGuideScriptArgs
    {
        public string ScriptName { get; set; }
    }
}
