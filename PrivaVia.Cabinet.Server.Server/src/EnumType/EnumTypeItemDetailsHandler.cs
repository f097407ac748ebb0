/*
 * Stores and reads the one details record for each lookup item, keyed by its EnumTypeItemId,
 * through a single generic handler. Get reads by passing a probe object that holds only that id,
 * and CreateOrUpdate uses such a read to decide whether to insert a new record or overwrite the
 * existing one.
 */
using System;
using log4net;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EnumType;


namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypeItemDetailsHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EnumTypeItemDetailsHandler));

        readonly GenericHandler<PrivaVia.Product.F2.Common.EnumType.EnumTypeItemDetails> Handler;

        public EnumTypeItemDetailsHandler()
        {
            Handler = new GenericHandler<EnumTypeItemDetails>(null, null, null);
        }

        public EnumTypeItemDetails Get(int enumTypeItemId, bool useLock = false)
        {
            // Only the key is set on the probe, so the read is by EnumTypeItemId alone.
            var details = new EnumTypeItemDetails { EnumTypeItemId = enumTypeItemId };
            return Handler.Read(details, useLock, true);
        }

        public int Create(EnumTypeItemDetails details)
        {
            // The cast assumes Create returns the new key as an int.
            return (int)Handler.Create(details);
        }

        public void Update(EnumTypeItemDetails details)
        {
            Handler.Update(details);
        }

        /// <summary>
        /// Reads with a lock before choosing between create and update. On update it returns the
        /// caller's EnumTypeItemId.
        /// </summary>
        public int CreateOrUpdate(EnumTypeItemDetails details)
        {
            // Checked up front, because the id is read from details before any database call.
            if (details == null)
                throw new ArgumentNullException("details");

            var existingDetails = Get(details.EnumTypeItemId, true);
            // No record for this id yet, so a new one is inserted.
            if (existingDetails == null)
            {
                logger.DebugFormat("Creating details for enumTypeItems: {0}", details.EnumTypeItemId);
                return Create(details);
            }
            else
            {
                logger.DebugFormat("Updating existing details with enumTypeItemId: {0}", details.EnumTypeItemId);
                Update(details);
                return details.EnumTypeItemId;
            }
        }

    }
}
