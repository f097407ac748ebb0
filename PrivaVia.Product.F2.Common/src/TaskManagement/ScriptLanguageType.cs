/*
 * Language a script is written in: Ruby or F2.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public enum ScriptLanguageType
    {
        Ruby,
        F2
    }
}
