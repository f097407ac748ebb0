namespace F2ExtensionGenerator.Base.Specification.InternalValidators
{
    /// <summary>
    /// A reference from a page or login element to an inline validator by name.
    /// </summary>
    public class InlineValidation
    {
        public string Name { get; set; }
    }
}
