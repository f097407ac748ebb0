namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The values merged into the "BasicExtensionModel" template.
    /// </summary>
    public class ExtensionModelMergeData
    {
        public string ExtensionName { get; set; }
        public string ExtensionTitle { get; set; }
    }
}
