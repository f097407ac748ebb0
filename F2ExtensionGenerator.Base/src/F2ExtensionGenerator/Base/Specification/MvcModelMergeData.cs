namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The values merged into the MVC model templates ("MvcModel", "MyCasesMvcModel").
    /// </summary>
    public class MvcModelMergeData
    {
        public string ExtensionName { get; set; }
    }
}
