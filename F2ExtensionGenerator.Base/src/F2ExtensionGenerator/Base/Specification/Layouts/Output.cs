
/*
 * Describes a service output mapping and emits its C# initializer. ServiceParameter falls back to
 * FieldName until it is set to a non-null value, and assigning null brings the fallback back.
 */
namespace F2ExtensionGenerator.Base.Specification.Layouts {
    public class Output : Base {
        private string _serviceParameter;
        public string ServiceParameter { get { return _serviceParameter ?? FieldName; } set { _serviceParameter = value; } }
        public string FieldName { get; set; }

        public string BuildLayoutConstructor()
        {
            return $@"new Output {{ ServiceParameter = {EscapeForCSharpString(ServiceParameter)}, FieldName = {EscapeForCSharpString(FieldName)}}}";
        }
    }
}
