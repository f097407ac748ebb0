/*
 * Result bundling an extension record with the document field entries and simple navigation cases
 * that belong to the same case field lookup.
 */
using System.Collections.Generic;

using PrivaVia.Product.F2.Common.Extensions;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class GetCaseFieldRelatedDataResult
    {
        public ExtensionRecordDTO ExtensionRecord { get; set; }
        public List<DocumentField> DocumentFieldDocuments { get; set; }
        public List<NavigationSimpleCase> CaseFieldCases { get; set; }
    }
}
