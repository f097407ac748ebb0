using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Handler for F2OfficeMetaDataRemoverQueue
    /// </summary>
    public class F2OfficeMetaDataRemoverQueueHandler : NotificationReceiver
    {
        private GenericHandler<F2OfficeMetaDataRemoverQueue> OfficeMetaDataRemoverQueueHandler { get; }

        public F2OfficeMetaDataRemoverQueueHandler()
        {
            this.OfficeMetaDataRemoverQueueHandler = new GenericHandler<F2OfficeMetaDataRemoverQueue>(this, null, null);
        }

        /// <summary>
        /// Places a job on this queue.
        /// </summary>
        public int? Create(long dossierNodeId, int staffId, int organizationId, bool sendDossierAfterMetaDataRemoved, bool closeDossier, DocumentAttachmentFormat defaultAttachmentFormat, SendWithCheckArgs sendArgs)
        {
            //Opret kun en jobentry per dossier, ved først at slette et eller flere gamle jobs for dossieret
            var parameters = new Dictionary<string, object> {
                { "@DossierNodeId", dossierNodeId },
            };

            // Every existing job for the dossier is deleted first, so at most one job per dossier
            // remains after the insert. The read and the delete are not atomic with the insert.
            var oldEntries = OfficeMetaDataRemoverQueueHandler.Read("DossiernodeId=@DossierNodeId", parameters);

            foreach (var oldEntry in oldEntries)
            {
                Delete(oldEntry);
            }

            var entry = new F2OfficeMetaDataRemoverQueue
            {
                DossierNodeId = dossierNodeId,
                StaffId = staffId,
                OrganizationId = organizationId,
                SendDossierAfterMetaDataRemoved = sendDossierAfterMetaDataRemoved,
                CloseDossier = closeDossier,
                DefaultAttachmentFormat = defaultAttachmentFormat,
                SerializedSendArgs = sendArgs.Serialize(),
            };

            // The generic Create returns an object, which is unboxed to int. A different key type
            // throws InvalidCastException.
            return (int)OfficeMetaDataRemoverQueueHandler.Create(entry);
        }

        /// <summary>
        /// Læser et enkelt job med det givne id. Returverdi er null hvis der ikke er nogen.
        /// </summary>
        public F2OfficeMetaDataRemoverQueue Read(int id, bool useLock)
        {
            return OfficeMetaDataRemoverQueueHandler.Read(new F2OfficeMetaDataRemoverQueue { Id = id }, useLock, true);
        }

        public void Update(F2OfficeMetaDataRemoverQueue entry)
        {
            OfficeMetaDataRemoverQueueHandler.Update(entry);
        }

        public void Delete(F2OfficeMetaDataRemoverQueue entry)
        {
            OfficeMetaDataRemoverQueueHandler.Delete(entry);
        }

        /// <summary>
        /// Hent næste job i køen, der ikke har en fejlmeddelelse. Denne afspejler status for et igangværende Job: Hvis fejlmeddelelsen er null, er Jobbet ikke færdigt. Hvis der er en fejlmeddelelse er jobbet færdigt og fejlmeddelelsen fortæller hvordan det gik: Hvis stringen er tom gik det OK, ellers fik jobbet en fejl.
        /// </summary>
        public F2OfficeMetaDataRemoverQueue ReadNextInQueue()
        {
            // Only unfinished jobs, meaning ErrorMessage is null, are read, ordered by
            // NextAttempt, and at most one row is taken. Returns null when the queue has none.
            return OfficeMetaDataRemoverQueueHandler.Read("ErrorMessage is null", null, 1, "NextAttempt").FirstOrDefault();
        }

        /// <summary>
        /// This method may be expensive in threads but CAN be used to wait for all operations on a specific Id to finish processing.
        /// </summary>
        /// <param name="queueId"></param>
        public void WaitForCompletion(int queueId)
        {
            // Polls once per second with no timeout, blocking the calling thread. It returns when
            // the job row is gone and throws when the job is marked finished with a non-empty
            // message.
            while (true)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));

                var job = Read(queueId, false);
                if (job == null) return;
                // An empty ErrorMessage means the job finished OK, but the loop keeps polling
                // until the row is deleted.
                if (!string.IsNullOrEmpty(job.ErrorMessage))
                    throw new CriticalException(job.ErrorMessage);
            }
        }
    }
}
