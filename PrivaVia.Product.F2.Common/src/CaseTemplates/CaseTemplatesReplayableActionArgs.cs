/*
 * Base for replayable case template actions: subclasses pass their replay action kind to the base
 * constructor and add a title.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public abstract class CaseTemplatesReplayableActionArgs : ReplayableActionArgs
    {
        public CaseTemplatesReplayableActionArgs(ReplayActionsEnum replayActionType) : base(replayActionType)
        {
        }

        public string Title { get; set; }
    }
}
