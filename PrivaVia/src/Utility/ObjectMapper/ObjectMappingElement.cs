namespace PrivaVia.Utility.ObjectMapper
{
    /// <summary>
    /// The mapping of one field, as looked up by IObjectMapping.GetElement.
    /// </summary>
    public class ObjectMappingElement
    {
        public string Name { get; set; }
    }
}
