/*
 * Names a validation and an optional list. IsValid accepts only a non-null instance whose Name is
 * not blank, and ValidOrNull returns that same instance or null.
 */
namespace PrivaVia.F2.SelfService.Common.ExternalValidators
{
    public class ExternalValidation
    {
        public string Name { get; set; }
        public string ListName { get; set; }

        public static bool IsValid(ExternalValidation ev)
        {
            return ev != null && !string.IsNullOrWhiteSpace(ev.Name);
        }

        /// <summary>
        /// A default instance has a null Name and so fails IsValid.
        /// </summary>
        public ExternalValidation() : this(null)
        {
        }

        public ExternalValidation(string name, string listName = null)
        {
            Name = name;
            ListName = listName;
        }

        public static ExternalValidation ValidOrNull(ExternalValidation ev)
        {
            return IsValid(ev) ? ev : null;
        }
    }
}
