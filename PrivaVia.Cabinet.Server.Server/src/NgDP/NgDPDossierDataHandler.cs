/*
 * Stores one NgDPDossierData row per dossier through a GenericHandler, keyed by dossier node id.
 * Upsert creates that row or refreshes it.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPDossierDataHandler
    {
        protected GenericHandler<NgDPDossierData> Handler { get; } = new GenericHandler<NgDPDossierData>();

        public NgDPDossierData GetNullable(long dossierNodeId, bool useLock) => Handler.GetNullable(dossierNodeId, useLock);

        public NgDPDossierData Get(long dossierNodeId, bool useLock) => Handler.Get(dossierNodeId, useLock);

        public void Create(NgDPDossierData data) => Handler.Create(data);

        public void Update(NgDPDossierData data) => Handler.Update(data);

        /// <summary>
        /// Updates the dossier's row, or creates it when there is none.
        /// </summary>
        public void Upsert(NgDPDossierData data) =>
            Handler.Upsert(data.DossierNodeId, () => data, existing =>
            {
                // Only these four choice fields are copied onto the stored row. A field added to
                // NgDPDossierData must be added here too, or an upsert keeps its old value.
                existing.PostType = data.PostType;
                existing.Replyability = data.Replyability;
                existing.SendAsMandatory = data.SendAsMandatory;
                existing.MainDocument = data.MainDocument;
            });

        /// <summary>
        /// With doThrowMissingResource false, deleting for a dossier that has no row is not an
        /// error.
        /// </summary>
        public void Delete(long dossierNodeId) => Handler.DeleteById(dossierNodeId, doThrowMissingResource: false);
    }
}
