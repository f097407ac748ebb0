/*
 * Manages subscriptions by storing them through a subscription handler and, when a subscription
 * points at a dossier, keeping the subscriber registered as that dossier's observer. Incoming args
 * are converted to stored subscriptions. Stored records are read back and converted to DTOs that
 * carry the subscriber party and the dossier read through the dossier handler. Add, update and
 * delete each read the stored record, so observer changes follow the dossier it names. The current
 * user context is resolved from the object container on every access rather than held.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using PrivaVia.F2;
using PrivaVia.F2.Messages.F2CShare;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2Subscriptions;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Authenticate.Client;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.F2Subscriptions
{
    public class F2SubscriptionService
    {
        /// <summary>
        /// This is resolved from the container each time it is read, so every call sees the context
        /// current at that moment.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// Both handlers are created once per service instance in the constructor and shared by
        /// every method.
        /// </summary>
        private F2SubscriptionHandler Handler { get; set; }
        private F2DossierHandler F2DossierHandler { get; set; }

        public F2SubscriptionService()
        {
            Handler = new F2SubscriptionHandler();
            F2DossierHandler = new F2DossierHandler();
        }



        #region subscription methods

        /// <summary>
        /// The new record is read back by its returned id so the DTO reflects what was stored. Only
        /// when it resolves to a dossier is the subscriber made an observer, the DTO's subscriber
        /// replaced by the party that call returns, and the dossier's node access recalculated.
        /// </summary>
        public F2SubscriptionDTO AddF2Subscription(F2SubscriptionArgs args)
        {
            var f2SubscriptionId = Handler.CreateF2Subscription(this.Convert(args));
            var f2SubscriptionDTO = this.Convert(Handler.GetF2Subscription(f2SubscriptionId));

            if (f2SubscriptionDTO.SubscriptionDossier != null)
            {
                f2SubscriptionDTO.Subscriber = EsdhPartyHandler.SetDossierObserver(f2SubscriptionDTO.SubscriptionDossier,
                                       f2SubscriptionDTO.Subscriber, CurrentUserInformation.CurrentUserInfo);

                AccessHandler.UpdateDossierNodeAccess(f2SubscriptionDTO.SubscriptionDossier.NodeId);
            }

            return f2SubscriptionDTO;
        }

        /// <summary>
        /// A missing id is treated as a new subscription. The old value is read before the update
        /// because afterwards the previous dossier can no longer be found. The observer is removed
        /// from the old dossier and then set on the new one, even when both are the same dossier.
        /// </summary>
        public F2SubscriptionDTO UpdateF2Subscription(F2SubscriptionArgs args)
        {
            if (args.Id == null) return AddF2Subscription(args);

            var oldValue = this.Convert(Handler.GetF2Subscription(args.Id.Value));
            Handler.UpdateF2Subscription(this.Convert(args));

            var newValue = this.Convert(Handler.GetF2Subscription(args.Id.Value));

            if (oldValue.SubscriptionDossier != null)
                EsdhPartyHandler.RemoveDossierObserver(oldValue.SubscriptionDossier, oldValue.Subscriber, CurrentUserInformation.CurrentUserInfo);

            if (newValue.SubscriptionDossier != null)
            {
                newValue.Subscriber = EsdhPartyHandler.SetDossierObserver(newValue.SubscriptionDossier, newValue.Subscriber, CurrentUserInformation.CurrentUserInfo);
                AccessHandler.UpdateDossierNodeAccess(newValue.SubscriptionDossier.NodeId);
            }

            return newValue;
        }

        /// <summary>
        /// Updates run one at a time in list order, and any item without an id is added instead.
        /// </summary>
        public List<F2SubscriptionDTO> UpdateF2Subscriptions(F2SubscriptionsArgs args)
        {
            List<F2SubscriptionDTO> result = new List<F2SubscriptionDTO>();
            foreach (var se in args.UpdateSubscriptions)
            {
                result.Add(UpdateF2Subscription(se));
            }

            return result;
        }


        /// <summary>
        /// The id must be set, since its Value is read directly. The record is read before deletion
        /// so its dossier is still known when the subscriber is removed as observer.
        /// </summary>
        public void DeleteF2Subscription(F2SubscriptionArgs args)
        {
            var oldValue = this.Convert(Handler.GetF2Subscription(args.Id.Value));

            if (oldValue.SubscriptionDossier != null)
            {
                EsdhPartyHandler.RemoveDossierObserver(oldValue.SubscriptionDossier, oldValue.Subscriber, CurrentUserInformation.CurrentUserInfo);
            }

            Handler.DeleteF2Subscription(this.Convert(args));
        }


        public F2SubscriptionsDTO GetF2Subscriptions(GetF2Subscriptions args)
        {
            F2SubscriptionsDTO result = new F2SubscriptionsDTO();

            // With no type given, all subscriptions on the object are returned regardless of type.
            if (args.F2SubscriptionType != null)
                result.F2Subscriptions = GetF2Subscriptions(args.SubscriptionObjectId, args.F2SubscriptionType.Value);
            else
                result.F2Subscriptions = GetF2Subscriptions(args.SubscriptionObjectId);

            return result;
        }

        /// <summary>
        /// This returns the stored records as they are, without conversion to DTOs.
        /// </summary>
        public List<F2Subscription> GetF2SubscriptionsFromObjectId(long objectId)
        {
            return Handler.GetF2Subscriptions(objectId);
        }

        private List<F2SubscriptionDTO> GetF2Subscriptions(long nodeId)
        {
            List<F2SubscriptionDTO> result = new List<F2SubscriptionDTO>();
            foreach (var f2Subscription in Handler.GetF2Subscriptions(nodeId))
            {
                result.Add(this.Convert(f2Subscription));
            }

            return result;
        }

        private List<F2SubscriptionDTO> GetF2Subscriptions(long nodeId, F2SubscriptionTypes f2SubscriptionType)
        {
            List<F2SubscriptionDTO> result = new List<F2SubscriptionDTO>();
            foreach (var f2Subscription in Handler.GetF2Subscriptions(nodeId, f2SubscriptionType))
            {
                result.Add(this.Convert(f2Subscription));
            }

            return result;
        }

        #endregion

        #region converter

        /// <summary>
        /// A null id becomes 0 in the stored record.
        /// </summary>
        private F2Subscription Convert(F2SubscriptionArgs args)
        {
            return new F2Subscription
            {
                Id = args.Id == null ? 0 : args.Id.Value,
                Action = args.Action,
                SubscriberDocId = args.SubscriberDocId,
                SubscriptionObjectId = args.SubscriptionObjectId,
                SubscriptionObjectType = args.SubscriptionType
            };
        }


        /// <summary>
        /// The subscriber id is cast to int before the party registry lookup. The subscription
        /// object id must have a value, since its Value is read for the dossier read.
        /// </summary>
        private F2SubscriptionDTO Convert(F2Subscription obj)
        {
            return new F2SubscriptionDTO
            {
                Id = obj.Id,
                SubscriptionType = obj.SubscriptionObjectType,
                Subscriber = EsdhPartyHandler.GetPartyFromPartyRegistry((int)obj.SubscriberDocId, null, CurrentUserInformation.CurrentUserInfo, false, false, false, false),
                Action = obj.Action,
                SubscriptionDossier = F2DossierHandler.ProtectedRead(obj.SubscriptionObjectId.Value, true)
            };
        }
        #endregion


    }
}
