/*
 * Holds one shared expression type of TypeId.ScriptType, exposed as Void.
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public static class ScriptTypes
    {
        private static ExpressionType _void;

        public static ExpressionType Void
        {
            get
            {
                // Created on the first read and returned unchanged on later reads.
                if (_void == null)
                    _void = new ExpressionType(ExpressionType.TypeId.ScriptType);
                return _void;
            }
        }
    }
}
