/*
 * Stores and looks up endorsement copies belonging to public disclosure dossiers. Each instance
 * resolves the current user context at construction and uses one GenericHandler for the
 * PublicDisclosureEndorsement mapping. Save follows the same create-or-update pattern as the other
 * dossier item handlers and returns the freshly read row.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class PublicDisclosureEndorsementHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicDisclosureEndorsementHandler));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<PublicDisclosureEndorsement> Handler;

        public PublicDisclosureEndorsementHandler()
        {
            // Resolved once from the PrivaVia object container, so the context is the one current
            // when the handler is built.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<PublicDisclosureEndorsement>();
        }

        /// <summary>
        /// An Id of zero, or an Id with no stored row, leads to Create and the new key; otherwise
        /// the row is updated. Either way the result is read back by key.
        /// </summary>
        public PublicDisclosureEndorsement Save(PublicDisclosureEndorsement publicDisclosureEndorsement)
        {
            long id = publicDisclosureEndorsement.Id;
            if (id == 0)
                id = (long)Handler.Create(publicDisclosureEndorsement);

            else
            {
                var row = Handler.Get<long>(publicDisclosureEndorsement.Id, true);
                if (row == null)
                    id = (long)Handler.Create(publicDisclosureEndorsement);
                else
                    Handler.Update(publicDisclosureEndorsement);
            }

            return Handler.Get(id);
        }

        public void DeletePublicDisclosureEndorsement(PublicDisclosureEndorsement end)
        {
            Handler.Delete(end);
        }

        /// <summary>
        /// Finder indstillinger for påtegnings listen for Public Disclosures. Hvilke påtegninger som bør vises.
        /// </summary>
        /// <param name="publicDisclosureDossierIds">Ud fra listen af PDD id'er fra Public Disclosure</param>
        /// <returns>Lsiten af de relevante påtegninger</returns>
        public List<PublicDisclosureEndorsement> GetEndorsementsForPublicDisclosure(List<long> publicDisclosureDossierIds)
        {
            // Reads all endorsement rows whose publicDisclosureDossier_Id is in the given list.
            return this.Handler.ReadFromIds(publicDisclosureDossierIds, "publicDisclosureDossier_Id");
        }

        /// <summary>
        /// Returns every endorsement copy made from one source endorsement, across all dossiers.
        /// </summary>
        public List<PublicDisclosureEndorsement> GetPublicDisclosureDossiersForEndorsement(long endorsement_Id)
        {
            return Handler.Read("OriginalEndorsement_Id = @param1", endorsement_Id);
        }
    }
}
