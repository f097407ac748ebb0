/*
 * Describes one template import. It registers itself as the ImportCaseTemplates replay action and
 * carries the raw content bytes plus an XSD path.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class ImportCaseTemplateArgs : CaseTemplatesReplayableActionArgs
    {
        public ImportCaseTemplateArgs() : base(ReplayActionsEnum.ImportCaseTemplates)
        {
            
        }
        public string XsdPath { get; set; }
        public byte[] Content { get; set; }
    }
}
