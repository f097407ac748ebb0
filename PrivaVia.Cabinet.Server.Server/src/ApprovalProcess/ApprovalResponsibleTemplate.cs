/*
 * Stores the responsible's subscription setting for a process template, one row per
 * ProcessTemplateId, and provides a handler that upserts, reads and deletes that row by the
 * template id.
 */
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;


namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    
    [Relation("ApprovalResponsibleTemplate")]
    public class ApprovalResponsibleTemplate
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        
        public long ProcessTemplateId { get; protected set; }
        
        public SubscribedToApprovalProcessActions SubscribedToActions { get; set; }

        public ApprovalResponsibleTemplate()
        {
        }

        public ApprovalResponsibleTemplate(SubscribedToApprovalProcessActions subscribedToActions)
        {
            this.SubscribedToActions = subscribedToActions;
        }

        
        /// <summary>
        /// Must be called before CreateOrUpdate, because that lookup is keyed on ProcessTemplateId.
        /// </summary>
        public void RegisterProcessTemplate(long processTemplateId)
        {
            this.ProcessTemplateId = processTemplateId;
        }
    }

    public class ApprovalResponsibleTemplateHandler
    {
        private readonly GenericHandler<ApprovalResponsibleTemplate> Handler;
        
        public ApprovalResponsibleTemplateHandler()
        {
            this.Handler = new GenericHandler<ApprovalResponsibleTemplate>();
        }

        
        /// <summary>
        /// When a row exists, only SubscribedToActions is copied onto the stored row; the passed
        /// object itself is not updated.
        /// </summary>
        public void CreateOrUpdate(ApprovalResponsibleTemplate responsible)
        {
            var existing = this.Handler.Read("ProcessTemplateId = @param1", responsible.ProcessTemplateId).FirstOrDefault();
            if (existing != null)
            {
                existing.SubscribedToActions = responsible.SubscribedToActions;
                this.Handler.Update(existing);
            }
            else
            {
                this.Handler.Create(responsible);
            }
        }

        
        public ApprovalResponsibleTemplate GetFromTemplateId(long templateId)
        {
            // Returns the first row for the template, or null when there is none.
            return this.Handler.Read("ProcessTemplateId = @param1", templateId).FirstOrDefault();
        }
        
        public void Delete(long templateId)
        {
            // Removes every row for the template id, not just one.
            this.Handler.Delete("ProcessTemplateId = @param1", templateId);
        }
    }
}
