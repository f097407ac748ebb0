/*
 * Abstract base for merge-field request arguments; the XmlInclude attributes let XmlSerializer
 * handle the two listed subclasses through this base.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.MergeFields.Args
{
    [XmlInclude(typeof(GetMergeFieldsForApprovalProcessPDFTemplateArgs))]
    [XmlInclude(typeof(GetMergeFieldsForDocumentTemplateArgs))]
    public abstract class GetMergeFieldsArgsBase
    {
    }
}
