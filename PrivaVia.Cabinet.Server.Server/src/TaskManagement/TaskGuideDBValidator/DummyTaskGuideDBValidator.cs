/*
 * Implements the task guide database checks without consulting anything. Every reference and
 * template check returns true, and a party type lookup returns an item built with the given name
 * for both constructor arguments.
 */
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator
{
    public class DummyTaskGuideDBValidator : ITaskGuideDBValidator
    {
        public bool DisplayFieldReferenceIsValidCaseProperty(string property, HashSet<string> coreCaseFields)
        {
            return true;
        }

        public bool DisplayFieldReferenceIsValidNodePartyType(string nodePartyType)
        {
            return true;
        }

        public bool DocumentTemplateExsists(string documentKey)
        {
            return true;
        }

        public EnumTypeItem GetPartyType(string partyType)
        {
            return new EnumTypeItem(partyType, partyType);
        }
    }
}
