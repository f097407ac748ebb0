/*
 * Assertion helper for scripts. IsTrue negates its condition and hands it to IsFalse, and IsFalse
 * calls Fail, which throws ScriptAssertionException with the given message.
 */
using System;

namespace PrivaVia.F2.Scripting.Interface.Assertion
{
    [Serializable()]
    public class ScriptAssertion
    {
        public void Fail(string message)
        {
            throw new ScriptAssertionException(message);
        }

        public void IsFalse(bool condition, string message)
        {
            if (condition)
                Fail(message);
        }

        public void IsTrue(bool condition, string message)
        {
            IsFalse(!condition, message);
        }
    }
}
