namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Layout element "AutoDataFieldList": a data field list the client lays out by itself.
    /// </summary>
    public class AutoDataFieldListDefinition : DataFieldListDefinition
    {
        public override string ElementName => "AutoDataFieldList";
    }
}
