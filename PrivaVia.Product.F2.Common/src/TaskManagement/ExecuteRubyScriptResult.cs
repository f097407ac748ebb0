/*
 * Outcome of a Ruby script run: a success flag, the script's result text and a message.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteRubyScriptResult
    {
        public bool Success { get; set; }
        public string RubyResult { get; set; }
        public string Message { get; set; }

        public ExecuteRubyScriptResult()
        {
        }
    }
}
