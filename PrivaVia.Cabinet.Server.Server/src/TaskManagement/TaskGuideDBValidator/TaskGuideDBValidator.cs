/*
 * Checks task guide references against stored data, creating a fresh handler on each call. Case
 * properties, party types and document templates are each looked up through their own handler, and
 * the party type lookup is passed through unchanged.
 */
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common;

using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator
{
    public class TaskGuideDBValidator : ITaskGuideDBValidator
    {
        #region ITaskGuideDBValidator Members

        public bool DisplayFieldReferenceIsValidCaseProperty(string property, HashSet<string> coreCaseFields)
        {
            var eHandler = new EnumTypeItemsHandler();
            // Keyword titles are lowercased before being merged with the core fields, but property
            // is compared as given. For example, a keyword titled "Budget" matches only "budget".
            return coreCaseFields.Union(eHandler.GetItemsByTypeIdUnlocalized(PrivaVia.Product.F2.Common.EnumType.AutoCompleterEnumTypeId.KeyWord.ToString(),false).Select(eti => eti.Title.ToLower())).Contains(property);
        }

        public bool DisplayFieldReferenceIsValidNodePartyType(string nodePartyType)
        {
            var partyHandler = new DossierPartyTypeHandler();
            // Titles are compared exactly, so a name that differs only in letter case does not
            // match.
            return partyHandler.GetAllPartyTypes(false).Select(dpt => dpt.Title).Contains(nodePartyType);
        }

        public bool DocumentTemplateExsists(string documentKey)
        {
            return DocumentTemplateHandler.TemplateByKeyExists(documentKey);
        }

        public EnumTypeItem GetPartyType(string partyType)
        {
            DossierPartyTypeHandler handler = new DossierPartyTypeHandler();
            return handler.GetPartyType(partyType);
        }

        #endregion
    }
}
