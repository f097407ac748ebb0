namespace F2ExtensionGenerator.Base.Specification.Resources
{
    /// <summary>
    /// How a resource file is read; only CSV is known.
    /// </summary>
    public class DocumentFormat
    {
        public CSVFormat CSV { get; set; }
    }
}
