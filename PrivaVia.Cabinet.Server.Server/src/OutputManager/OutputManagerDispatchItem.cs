/*
 * Maps one row of the OutputManagerDispatchItem relation, which ties a dispatch id, channel,
 * postal type and last error to one version of a dossier document. The argument constructor fills
 * every mapped value except Id and EventLogLatestAcquired. Update later overwrites the changeable
 * values in place.
 */
using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.OutputManager;

namespace PrivaVia.Cabinet.Server.Server.OutputManager
{
    /// <summary>
    /// Persistant representation of a item waiting to be dispatched.
    /// </summary>
    [Relation("OutputManagerDispatchItem")]
    public class OutputManagerDispatchItem
    {
        #region Mapped Fields

        /// <summary>
        /// The argument constructor never sets this, so a new instance holds 0 until the database
        /// assigns the auto-increment key on insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public string DispatchId { get; protected set; }
        public long DossierNodeId { get; protected set; }
        public long DossierDocumentNumber { get; protected set; }
        public int DossierVersion { get; protected set; }
        public PostalType PostalType { get; protected set; }
        /// <summary>
        /// The constructor does not set this. It only changes through its public setter or through
        /// Update.
        /// </summary>
        public DateTime? EventLogLatestAcquired { get; set; }
        public string ErrorMessage { get; set; }
        public ChannelSelectionType Channel { get; protected set; }

        #endregion

        /// <summary>
        /// Use only for construction from database.
        /// </summary>
        public OutputManagerDispatchItem()
        {
        }

        public OutputManagerDispatchItem(string dispatchId, long dossierNodeId, long dossierDocumentNumber, int dossierVersion, PostalType postalType, ChannelSelectionType channel, string errorMessage = null)
        {
            DispatchId = dispatchId;
            DossierNodeId = dossierNodeId;
            DossierDocumentNumber = dossierDocumentNumber;
            DossierVersion = dossierVersion;
            PostalType = postalType;
            Channel = channel;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Id, DossierNodeId and DossierDocumentNumber are left untouched, so an updated row stays
        /// bound to the same dossier and document. The handler's Save copies an incoming item's
        /// values onto the stored row through this method.
        /// </summary>
        public void Update(string dispatchId, int dossierVersion, PostalType postalType, DateTime? eventLogLatestAcquired, string errorMessage, ChannelSelectionType channel)
        {
            DispatchId = dispatchId;
            DossierVersion = dossierVersion;
            PostalType = postalType;
            EventLogLatestAcquired = eventLogLatestAcquired;
            ErrorMessage = errorMessage;
            Channel = channel;
        }
    }
}
