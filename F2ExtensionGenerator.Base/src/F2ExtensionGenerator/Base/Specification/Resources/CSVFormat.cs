namespace F2ExtensionGenerator.Base.Specification.Resources
{
    /// <summary>
    /// A CSV resource file; the delimiter defaults to ';' when it is not given.
    /// </summary>
    public class CSVFormat
    {
        public string Delimiter { get; set; }
    }
}
