/*
 * Stores one mail-options record per dossier node, mainly the SecureSend flag, through a generic
 * data handler. Save looks the record up by Dossier_NodeId and then creates or updates it. Copy
 * reuses Save to give a target dossier the source's flag. The parameterless constructor takes its
 * user from the container's current-user service.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Rebus;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DossierMailOptionsHandler
    {
        private EsdhUserInfo CurrentUser;
        private GenericHandler<DossierMailOptions> Handler;

        public DossierMailOptionsHandler()
            : this(ObjectContainer.PrivaViaInstance.Resolve<PrivaVia.Product.F2.Common.CurrentUser.ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        public DossierMailOptionsHandler(EsdhUserInfo currentUser)
        {
            this.CurrentUser = currentUser;
            Handler = new GenericHandler<DossierMailOptions>();
        }

        /// <summary>
        /// Returns the record id in both paths. On create it casts the value returned by Create to
        /// long. On update it uses the loaded record's Id.
        /// </summary>
        public long Save(long dossier_NodeId, bool secureSend)
        {
            var options = GetMailOptionsForDossier(dossier_NodeId);
            long id;
            if (options == null)
            {
                id = (long)Handler.Create(new DossierMailOptions(dossier_NodeId, secureSend));
            }
            else
            {
                options.UpdateMailOptions(secureSend);
                Handler.Update(options);
                id = options.Id;
            }
            return id;
        }

        public DossierMailOptions GetMailOptionsForDossier(long dossierNodeId)
        {
            // Filters on Dossier_NodeId. If several rows match, only the first is used. With no
            // match this returns null.
            var options = Handler.Read("Dossier_NodeId = @dossierNodeId", new {dossierNodeId});
            var firstOptions = options.FirstOrDefault();
            return firstOptions;
        }

        public DossierMailOptions Get(long mailOptionsId)
        {
            return Handler.Get(mailOptionsId);
        }

        public void Copy(long sourceDossierNodeId, long targetDossierNodeId)
        {
            var sourceMailOptions = GetMailOptionsForDossier(sourceDossierNodeId);
            // Does nothing when the source has no options. Otherwise any existing target options
            // are overwritten.
            if (sourceMailOptions != null)
                Save(targetDossierNodeId, sourceMailOptions.SecureSend);
        }
    }
}
