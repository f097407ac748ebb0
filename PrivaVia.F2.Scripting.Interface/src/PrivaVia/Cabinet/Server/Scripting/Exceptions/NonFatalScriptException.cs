/*
 * Exception with only a message constructor, which passes the text to Exception.
 */
using System;

namespace PrivaVia.Cabinet.Server.Scripting.Exceptions
{
    public class NonFatalScriptException: Exception
    {

        public NonFatalScriptException(string message): base(message)
        {
        }
    }
}
