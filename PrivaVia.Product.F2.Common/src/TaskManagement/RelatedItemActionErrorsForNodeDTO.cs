/*
 * Groups error messages under the dossier or case node they belong to, with a localized display
 * title.
 */
using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RelatedItemActionErrorsForNodeDTO
    {
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        public long NodeId { get; set; }
        public string NodeDisplayTitle { get; set; }
        public List<string> Messages { get; set; }

        public static RelatedItemActionErrorsForNodeDTO Create(F2Dossier dossier, List<string> messages)
        {
            RelatedItemActionErrorsForNodeDTO e = new RelatedItemActionErrorsForNodeDTO();
            // A null dossier gives NodeId -1 and the plain title Dossier.
            e.NodeId = dossier?.NodeId ?? -1; ;
            e.NodeDisplayTitle = dossier != null
                ? _("{0} (dossier id: {1})", dossier.Title, dossier.DocumentNumber)
                : _("Dossier");
            e.Messages = messages;
            return e;
        }

        public static RelatedItemActionErrorsForNodeDTO Create(F2Case f2case, List<string> messages)
        {
            RelatedItemActionErrorsForNodeDTO e = new RelatedItemActionErrorsForNodeDTO();
            e.NodeId = f2case?.NodeId ?? -1; ;
            // Case titles read as Case, the case number, a colon and the title. Only the word Case
            // is localized, while the dossier title uses a localized format string.
            e.NodeDisplayTitle = f2case != null
            ? _("Case") + " " + f2case.F2CaseNumber + ": " + f2case.Title
            : _("Case");
            e.Messages = messages;
            return e;
        }
    }
}
