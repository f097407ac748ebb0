/*
 * Reads, creates, updates, deletes and finalizes minutes items through a generic database handler.
 * That handler has this object as notification receiver and logs with the user current at
 * construction. Items are found by their own id, by their minutes id or by their agenda item id.
 * Finalizing stamps the current user id and the local time on an item and saves it, either for one
 * item or for every item of one minutes.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Database.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    public class MinutesItemHandler : NotificationReceiver
    {
        private readonly GenericHandler<MinutesItem> _minutesItemHandler;
        /// <summary>
        /// Resolved from the container on every access, so finalizing stamps whoever is current at
        /// call time.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }

        private ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }
        private EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        public MinutesItemHandler()
        {
            string relationName = GenericHandler<MinutesItem>.GetRelationName(typeof(MinutesItem));
            // The logging provider keeps the user that was current when this handler was created.
            _minutesItemHandler = new GenericHandler<MinutesItem>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
        }

        /// <summary>
        /// Reads through a prototype that has only the key set, without a lock.
        /// </summary>
        public MinutesItem Get(long minutesItemId)
        {
            MinutesItem minutesItem = new MinutesItem { Id = minutesItemId };
            return _minutesItemHandler.Read(minutesItem, false);
        }

        public MinutesItem Create(MinutesItem item)
        {
            item.Id = (long)_minutesItemHandler.Create(item);
            return item;
        }

        public void Update(MinutesItem item)
        {
            _minutesItemHandler.Update(item);
        }

        public void Update(List<MinutesItem> items)
        {
            foreach (var item in items)
                Update(item);
        }

        /// <summary>
        /// Deletes row by row, so each delete goes through the handler separately. Delete by agenda
        /// item instead issues one conditional delete.
        /// </summary>
        public void DeleteAllMinutesItems(long minutesId)
        {
            List<MinutesItem> minutesItems = _minutesItemHandler.Read("Minutes_Id = @param1", minutesId);
            foreach (MinutesItem item in minutesItems)
            {
                _minutesItemHandler.Delete(item);
            }
        }

        /// <summary>
        /// The parameter is an agenda item id. One statement removes every minutes item linked to
        /// that agenda item.
        /// </summary>
        public void Delete(long agendaItemId)
        {
            _minutesItemHandler.Delete("AgendaItem_Id = @param1", agendaItemId);
        }

        public List<MinutesItem> GetMinutesItemsForMinutes(long minutesId)
        {
            var result = _minutesItemHandler.Read("Minutes_Id = @param1", minutesId);

            return result;
        }

        /// <summary>
        /// Returns the first match when several rows exist, and null when there is none.
        /// </summary>
        public MinutesItem GetMinutesItemForAgendaItem(long agendaItemId)
        {
            var items = _minutesItemHandler.Read("AgendaItem_Id = @param1", agendaItemId);
            
            if (items?.Count > 0)
                return items.First();
            return null;
        }

        /// <summary>
        /// Each item is stamped and updated on its own, one Update call per item.
        /// </summary>
        public void FinalizeMinutesItemsForMinutes(long minutesId){
            List<MinutesItem> items = GetMinutesItemsForMinutes(minutesId);
            foreach(var item in items )
                FinalizeMinutesItem(item);
        }

        /// <summary>
        /// An unknown id throws MissingResourceException instead of returning quietly.
        /// </summary>
        public void FinalizeMinutesItem(long minutesItemId)
        {
            MinutesItem minutesItem = _minutesItemHandler.Read("Id = @param1", minutesItemId).FirstOrDefault();
            
            if (minutesItem == null)
                throw new MissingResourceException($"MinutesItem with ID {minutesItemId} not found.");

            FinalizeMinutesItem(minutesItem);
        }

        public void FinalizeMinutesItem(MinutesItem minutesItem)
        {
            // DateTime.Now is the server's local time, not UTC.
            minutesItem.FinalizedBy  = CurrentUserInformation.CurrentUserId;
            minutesItem.FinalizedDate = DateTime.Now;
            _minutesItemHandler.Update(minutesItem);
        }
    }
}
