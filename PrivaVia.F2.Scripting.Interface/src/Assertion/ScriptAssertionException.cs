/*
 * Thrown by ScriptAssertion.Fail, passing the message straight to Exception.
 */
using System;

namespace PrivaVia.F2.Scripting.Interface.Assertion
{
    public class ScriptAssertionException : Exception
    {
        public ScriptAssertionException(string msg) : base(msg) { }
    }
}
