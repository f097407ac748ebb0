/*
 * Stores and looks up requisition copies belonging to public disclosure dossiers. Each instance
 * resolves the current user context when it is built and maps PublicDisclosureRequisition through
 * one GenericHandler. Save creates or updates a row and returns it read back by key.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public class PublicDisclosureRequisitionHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicDisclosureRequisitionHandler));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<PublicDisclosureRequisition> Handler;

        public PublicDisclosureRequisitionHandler()
        {
			CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<PublicDisclosureRequisition>();
        }

        /// <summary>
        /// An Id of zero, or an Id with no stored row, leads to Create with a new key; otherwise
        /// the row is updated. The result always comes from a fresh read.
        /// </summary>
        public PublicDisclosureRequisition Save(PublicDisclosureRequisition publicDisclosureRequisition)
        {
            long id = publicDisclosureRequisition.Id;
            if (id == 0)
                id = (long)Handler.Create(publicDisclosureRequisition);

            else
            {
                var row = Handler.Get<long>(publicDisclosureRequisition.Id, true);
                if (row == null)
                    id = (long)Handler.Create(publicDisclosureRequisition);
                else
                    Handler.Update(publicDisclosureRequisition);

            }

            return Handler.Get(id);
        }

        public void DeletePublicDisclosureRequisition(PublicDisclosureRequisition req)
        {
            Handler.Delete(req);
        }


        /// <summary>
        /// Trækker en liste af PublicDisclosureRequisition ud fra citationslisten.
        /// </summary>
        public List<PublicDisclosureRequisition> GetRequisitionsForPublicDisclosure(List<long> publicDisclosureDossierIds)
        {
            // Reads all requisition rows whose publicDisclosureDossier_Id is in the given list.
            return this.Handler.ReadFromIds(publicDisclosureDossierIds, "publicDisclosureDossier_Id");
        }

        /// <summary>
        /// Returns every copy of one source requisition, across all dossiers.
        /// </summary>
        public List<PublicDisclosureRequisition> GetPublicDisclosureDossiersForRequisition(long requisition_Id)
        {
            return Handler.Read("OriginalRequisition_Id = @param1", requisition_Id);
        }
    }
}
