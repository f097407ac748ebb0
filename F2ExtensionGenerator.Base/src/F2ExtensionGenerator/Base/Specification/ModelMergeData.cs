namespace F2ExtensionGenerator.Base.Specification
{
    /// <summary>
    /// The values merged into a basic model template ("BasicModel", "MyCasesModel"); each is C#
    /// code written by the extension.
    /// </summary>
    public class ModelMergeData
    {
        public string ExtensionName { get; set; }
        public string GetOrdersInternal { get; set; }
        public string GetOrderPrices { get; set; }
        public string PropertyDefinitions { get; set; }
        public string AllPropertyNames { get; set; }
        public string SetValuePropertyNames { get; set; }
        public string VariableDefinitions { get; set; }
        public string ProductDefinitions { get; set; }
        public string RequiredProperties { get; set; }
        public string VisibleProperties { get; set; }
        public string DateRangeProperties { get; set; }
        public string VisiblePages { get; set; }
        public string DropDownSourceExpressions { get; set; }
        public string TypeDefinitions { get; set; }
    }
}
