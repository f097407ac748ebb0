/*
 * Document namespace whose EmptyValue member has the document type, resolved through
 * F2ScriptTypeNamespaceBase.
 */
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;

public class F2ScriptDocumentNamespaceType : F2ScriptTypeNamespaceBase
{
    public override string Name => "document_namespace";

    public override ExpressionType ItemType => ExpressionType.DocumentType;
}
