/*
 * Eager script value: Orig and New start equal, and an assignment marks the value dirty only when
 * it differs by object.Equals.
 */
namespace PrivaVia.F2.Scripting.Interface.Values
{
    public class ScriptValueStrict<T> : IScriptValue<T>
    {
        public bool IsDirty { get; private set; }
        public T Orig { get; }
        private T _value;
        public T New
        {
            get { return _value; }
            set {
                // Returning to the original keeps the value dirty: setting 1, then 2, then 1
                // leaves New at 1 with IsDirty still true.
                if (!object.Equals(value, _value))
                {
                    IsDirty = true;
                    _value = value;
                }
            }
        }

        public ScriptValueStrict(T initialValue)
        {
            IsDirty = false;
            Orig = initialValue;
            _value = initialValue;
        }
    }
}
