/*
 * Maps one row of the OutputManagerRecipientChannelAvailability relation: the channel availability
 * result stored for a Cxr value combined with an optional dispatch type id and an optional content
 * type id, stamped with LastUpdated. ToDTO projects the row into the GetChannelChoiceDTO shape.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.OutputManager;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    /// <summary>
    /// Stores the channel available for a particular recipient given dispatch type and content type
    /// </summary>
    [Relation("OutputManagerRecipientChannelAvailability")]
    public class OutputManagerRecipientChannelAvailability
    {
        #region Mapped Fields

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public string Cxr { get; protected set; }
        /// <summary>
        /// This may be null. The handler matches a null value with IS NULL when looking up rows.
        /// </summary>
        public string DispatchTypeId { get; protected set; }
        public string ContentTypeId { get; protected set; }
        /// <summary>
        /// This and LastUpdated are the only publicly settable values. They are what the handler's
        /// Save overwrites on an existing row.
        /// </summary>
        public ChannelAvailabilityType ChannelChoiceResult { get; set; }
        public DateTime LastUpdated { get; set; }
        
        #endregion

        /// <summary>
        /// Use only for construction from database.
        /// </summary>
        public OutputManagerRecipientChannelAvailability()
        {
        }

        public OutputManagerRecipientChannelAvailability(string cxr, string dispatchTypeId, string contentTypeId, ChannelAvailabilityType channelChoiceResult, DateTime lastUpdated)
        {
            Cxr = cxr;
            DispatchTypeId = dispatchTypeId;
            ContentTypeId = contentTypeId;
            ChannelChoiceResult = channelChoiceResult;
            LastUpdated = lastUpdated;
        }

        /// <summary>
        /// The DTO carries only the availability result, the Cxr and the timestamp. Id,
        /// DispatchTypeId and ContentTypeId are dropped.
        /// </summary>
        public GetChannelChoiceDTO ToDTO()
        {
            return new GetChannelChoiceDTO
            {
                ChannelAvailability = ChannelChoiceResult,
                Cxr = Cxr,
                LastUpdated = LastUpdated
            };
        }
    }

    
}
