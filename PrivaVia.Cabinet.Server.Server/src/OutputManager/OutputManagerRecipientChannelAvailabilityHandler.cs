/*
 * Stores and looks up channel availability rows keyed by the combination of Cxr, DispatchTypeId
 * and ContentTypeId. ReadNullable builds a different filter for each null pattern of the two type
 * ids. Save uses the same lookup to choose between inserting a new row and refreshing the stored
 * one.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    public class OutputManagerRecipientChannelAvailabilityHandler
    {
        protected GenericHandler<OutputManagerRecipientChannelAvailability> Handler { get; set; }

        public OutputManagerRecipientChannelAvailabilityHandler()
        {
            Handler = new GenericHandler<OutputManagerRecipientChannelAvailability>();
        }

        public long Create(OutputManagerRecipientChannelAvailability recipientChannelAvailability)
        {
            return (long)Handler.Create(recipientChannelAvailability);
        }

        public OutputManagerRecipientChannelAvailability Get(long id, bool useLock = false)
        {
            return Handler.Get(id, useLock);
        }

        public OutputManagerRecipientChannelAvailability ReadNullable(string cxr, string dispatchTypeId, string contentTypeId)
        {
            // In SQL, comparing a column with NULL using "=" never matches, so each null id needs
            // IS NULL instead. The four branches cover every null combination. For example,
            // dispatchTypeId "A" with a null contentTypeId takes the third branch, binding "A" as
            // @param2.
            if (dispatchTypeId == null && contentTypeId == null)
                return Handler.ReadSingleNullable("Cxr = @param1 AND DispatchTypeId IS NULL AND ContentTypeId IS NULL", cxr);
            if (dispatchTypeId == null)
                return Handler.ReadSingleNullable("Cxr = @param1 AND DispatchTypeId IS NULL AND ContentTypeId = @param2", cxr, contentTypeId);
            if (contentTypeId == null)
                return Handler.ReadSingleNullable("Cxr = @param1 AND DispatchTypeId = @param2 AND ContentTypeId IS NULL", cxr, dispatchTypeId);
            return Handler.ReadSingleNullable("Cxr = @param1 AND DispatchTypeId = @param2 AND ContentTypeId = @param3", cxr, dispatchTypeId, contentTypeId);
        }

        public void Update(OutputManagerRecipientChannelAvailability recipientChannelAvailability)
        {
            Handler.Update(recipientChannelAvailability);
        }

        public void Save(OutputManagerRecipientChannelAvailability recipientChannelAvailability)
        {
            var receiver = ReadNullable(recipientChannelAvailability.Cxr, recipientChannelAvailability.DispatchTypeId, recipientChannelAvailability.ContentTypeId);

            if (receiver == null)
                Create(recipientChannelAvailability);
            else
            {
                // The three key values already match, so only the result and the timestamp change.
                receiver.ChannelChoiceResult = recipientChannelAvailability.ChannelChoiceResult;
                // An existing row is stamped with the current local time, and the caller's
                // LastUpdated value is ignored.
                receiver.LastUpdated = DateTime.Now;
                Update(receiver);
            }
        }
    }
}
