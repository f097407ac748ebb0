/*
 * Holds the XML namespace and process name for extension records, and builds editor keys from a
 * node id and a name.
 */
namespace PrivaVia.Product.F2.Common.Extensions;

public static class ExtensionConstants
{
    public const string ExtensionRecordXmlNamespace = "http://records.example/f2/extension-record/schema";

    public const string CaseInfoProcessName = "CaseInfo";

    public static string CreateCaseInfoEditorKey(long nodeId)
    {
        return CreateRecordDocumentEditorKey(nodeId, CaseInfoProcessName);
    }

    public static string CreateRecordDocumentEditorKey(long nodeId, string name)
    {
        // For nodeId 42 and the name CaseInfo, the key is "extra-data-CaseInfo-42".
        return $"extra-data-{name}-{nodeId}";
    }
}
