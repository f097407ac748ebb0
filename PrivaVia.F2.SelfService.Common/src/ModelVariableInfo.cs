/*
 * Carries one name string, set at construction and reassignable later.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class ModelVariableInfo
    {
        public ModelVariableInfo(string name)
        {
            // Stored unchecked, so null or empty names are kept.
            Name = name;
        }
        public string Name { get; set; }
    }
}
