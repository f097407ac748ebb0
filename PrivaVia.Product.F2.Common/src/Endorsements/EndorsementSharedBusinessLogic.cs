/*
 * Decides whether endorsements on the dossier given to the constructor may be added or edited.
 * Each check returns a CanResult whose failure carries a localized message, and each bool method
 * reads Can from its WithResult counterpart. The checks run in order, so only the first failing
 * condition is reported.
 */
using PrivaVia.Utility;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Product.F2.Common.Endorsements
{
    public class EndorsementSharedBusinessLogic
    {
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        
        private F2Dossier Dossier;

        public EndorsementSharedBusinessLogic(F2Dossier dossier)
        {
            this.Dossier = dossier;
        }

        /// <summary>
        /// The status is passed in separately rather than read from the dossier; a locked dossier
        /// is reported before a closed, library, private, binned or inactive one.
        /// </summary>
        public CanResult CanAddEndorsementWithResult(DossierStatusTypes dossierStatus)
        {
            if (this.Dossier.NodeIsLocked)
                return CanResult.Failure(_("The dossier is locked."));
            else if (dossierStatus == DossierStatusTypes.Closed)
                return CanResult.Failure(_("You cannot add an endorsement to a closed dossier."));
            else if (this.Dossier.InLibrary)
                return CanResult.Failure(_("You cannot add an endorsement to a library dossier."));
            else if (this.Dossier.IsPrivate)
                return CanResult.Failure(_("You cannot add an endorsement to a private dossier."));
            else if (Dossier.IsBinned)
                return CanResult.Failure(_("You cannot add an endorsement to a binned dossier."));
            else if (!Dossier.ActiveVersion)
                return CanResult.Failure(_("You can only add an endorsement to the active version af a dossier."));
            else 
                return CanResult.Success;
        }

        public bool CanAddEndorsement(DossierStatusTypes dossierStatus)
        {
            return CanAddEndorsementWithResult(dossierStatus).Can;
        }
        
        public CanResult CanEditEndorsementWithResult()
        {
            // A dossier with no responsible may be edited by anyone; otherwise the responsible
            // must equal the current user id from the resolved ICurrentUserService.
            if (this.Dossier.NodeIsLocked)
                return CanResult.Failure(_("The dossier is locked."));
            else if (Dossier.ResponsibleId != null && Dossier.ResponsibleId != ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserId)
                return CanResult.Failure(_("Only the person responsible for the dossier may edit its endorsements."));
            else 
                return CanResult.Success;
        }

        public bool CanEditEndorsement()
        {
            return CanEditEndorsementWithResult().Can;
        }
    }
}
