namespace F2ExtensionGenerator.Base.Specification.ExternalValidators
{
    /// <summary>
    /// A reference to an external validator by name; ListName is set for a list field's records.
    /// </summary>
    public class ExternalValidation
    {
        public string Name { get; set; }
        public string ListName { get; set; }
    }
}
