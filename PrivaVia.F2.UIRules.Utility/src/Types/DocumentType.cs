/*
 * Expression type for documents, identified by TypeId.Document and printed as "Document".
 */
namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class DocumentType : ExpressionType
    {
        public DocumentType() : base(TypeId.Document) { }
        public override string ToString() => "Document";
    }
}
