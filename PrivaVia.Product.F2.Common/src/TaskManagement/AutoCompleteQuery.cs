/*
 * Request and reply shapes for an auto-complete lookup. The args carry a key, the case node, the
 * query text and named inputs of any type. The result reports success with a message and a list of
 * items, and each item has a value, display text and named string outputs.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public class AutoCompleteQueryArgs
{
    public string Key { get; set; }
    public long CaseNodeId { get; set; }
    public string Query { get; set; }
    public AutoCompleteQueryInput[] Inputs { get; set; }
}

public class AutoCompleteQueryInput
{
    public string Name { get; set; }
    public object Value { get; set; }
}

public class AutoCompleteQueryResult
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public AutoCompleteQueryResultItem[] Items { get; set; }
}

public class AutoCompleteQueryResultItem
{
    public object Value { get; set; }
    public string Display { get; set; }
    public AutoCompleteQueryResultItemOutput[] Outputs { get; set; }
}

public class AutoCompleteQueryResultItemOutput
{
    public string Name { get; set; }
    public string Value { get; set; }
}
