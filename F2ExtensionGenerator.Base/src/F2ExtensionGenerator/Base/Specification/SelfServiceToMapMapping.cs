namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// Sends the value of a self-service expression to a map property; SelfServiceExprJS is the
    /// expression in JavaScript, set when the minimap is validated.
    /// </summary>
    public class SelfServiceToMapMapping
    {
        public string SelfServiceExpr { get; set; }
        public string SelfServiceExprJS { get; set; }
        public string MapProperty { get; set; }
    }
}
