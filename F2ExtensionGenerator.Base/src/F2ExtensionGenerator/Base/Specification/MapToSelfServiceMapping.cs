namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// Copies a value from the map into a self-service property.
    /// </summary>
    public class MapToSelfServiceMapping
    {
        public string SelfServiceProperty { get; set; }
        public string MapProperty { get; set; }
    }
}
