/*
 * Stores the information recipients of an approval step template, each identified by a party doc
 * id and an optional membership id. A template built from a party gets its StepTemplate_Id later
 * through RegisterStepTemplate, so it can be created before its step template is known. ToDTO
 * looks the party up again in the party registry for the current user. The handler reads templates
 * by id or by step template ids. Its Save creates or updates a template depending on its id and on
 * whether a stored row exists, and Delete removes a list of templates one at a time.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
using ObjectContainer = PrivaVia.Castle.ObjectContainer;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [Relation("ApprovalInfoRecipientTemplate")]
    public class ApprovalInfoRecipientTemplate
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long StepTemplate_Id { get; protected set; }

        public int Doc_Id { get; protected set; }

        public int? Membership_Id { get; protected set; }

        /// <summary>
        /// A field initializer, so this runs for every constructor, including the parameterless
        /// one, and resolves the current user when the object is built.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;

        public ApprovalInfoRecipientTemplate()
        {

        }

        public ApprovalInfoRecipientTemplate(long stepTemplateId, int docId, int? membershipId)
        {
            StepTemplate_Id = stepTemplateId;
            Doc_Id = docId;
            Membership_Id = membershipId;
        }

        /// <summary>
        /// Requires the party to have a doc id. StepTemplate_Id stays 0 until RegisterStepTemplate is
        /// called.
        /// </summary>
        public ApprovalInfoRecipientTemplate(EsdhParty party)
        {
            // Both checks run before DocId.Value is read, so a null party or a party without a doc
            // id is rejected with an argument exception.
            party.Requires("party").IsNotNull();
            party.DocId.Requires("party.DocId").IsNotNull();
            Doc_Id = party.DocId.Value;
            Membership_Id = party.MembershipId;
        }

        #region Command methods

        /// <summary>
        /// Replaces the party with the same checks as the constructor; StepTemplate_Id is left as
        /// it is.
        /// </summary>
        public void UpdateRecipientTemplate(EsdhParty party)
        {
            party.Requires("party").IsNotNull();
            party.DocId.Requires("party.DocId").IsNotNull();
            Doc_Id = party.DocId.Value;
            Membership_Id = party.MembershipId;
        }

        public void RegisterStepTemplate(long stepTemplateId)
        {
            StepTemplate_Id = stepTemplateId;
        }

        #endregion


        public InfoRecipientTemplateDTO ToDTO()
        {
            // The party is resolved from the registry on each call, using the user context
            // captured when this template was built.
            InfoRecipientTemplateDTO dto = new InfoRecipientTemplateDTO() 
            {
                RecipientTemplateId = Id,
                Recipient = EsdhPartyHandler.GetPartyFromPartyRegistry(Doc_Id, Membership_Id, CurrentUserInformation.CurrentUserInfo, false, false, false, true)
            };

            return dto;
        }
    }

    public class ApprovalInfoRecipientTemplateHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalInfoRecipientTemplateHandler));

        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalInfoRecipientTemplate> Handler;

        public ApprovalInfoRecipientTemplateHandler()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<ApprovalInfoRecipientTemplate>();
        }

        public ApprovalInfoRecipientTemplate Get(long id)
        {
            return Handler.Get(id);
        }
        
        public List<ApprovalInfoRecipientTemplate> GetFromStepTemplateIds(List<long> ids)
        {
            var results = Handler.ReadFromIds(ids, "StepTemplate_Id", 5);
            return results;
        }

        private long Create(ApprovalInfoRecipientTemplate recipient)
        {
            return (long)Handler.Create(recipient);
        }

        private void Update(ApprovalInfoRecipientTemplate recipient)
        {
            Handler.Update(recipient);
        }

        /// <summary>
        /// Id 0 creates a row and returns the new id. Id 12 with no stored row also creates one and
        /// returns the new id, not 12. Id 12 with a stored row updates it and returns 12.
        /// </summary>
        public long Save(ApprovalInfoRecipientTemplate recipient)
        {
            var id = recipient.Id;

            if (id == 0)
            {
                id = Create(recipient);
            }
            else
            {
                ApprovalInfoRecipientTemplate existingRecipient = Get(id);

                if (existingRecipient == null)
                {
                    id = Create(recipient);
                }
                else
                {
                    Update(recipient);
                }
            }
            return id;
        }

        public void Delete(List<ApprovalInfoRecipientTemplate> recipients)
        {
            // Issues one delete per template; an empty list does nothing.
            foreach (ApprovalInfoRecipientTemplate recipient in recipients)
                Handler.Delete(recipient);
        }
    }
}
