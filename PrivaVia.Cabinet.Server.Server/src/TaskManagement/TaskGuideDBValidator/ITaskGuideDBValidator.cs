/*
 * Checks used in task guide validation: whether a document template exists, whether display field
 * references name a valid case property or node party type, and a party type lookup.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator
{
    public interface ITaskGuideDBValidator
    {
        bool DocumentTemplateExsists(string documentKey);

        bool DisplayFieldReferenceIsValidCaseProperty(
            string property,
            HashSet<string> coreCaseFields);

        bool DisplayFieldReferenceIsValidNodePartyType(string nodePartyType);

        EnumTypeItem GetPartyType(string partyType);
    }
}
