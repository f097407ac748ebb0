/*
 * Links approval-process templates to control areas and records each link that is added or
 * removed. Create and Delete go through a generic handler that is given this instance as its
 * notification receiver. The AfterCreate and AfterDelete overrides write an administrator-control
 * event log entry for each such record.
 */
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl
{
    internal sealed class AdministratorControlApprovalProcessHandler : NotificationReceiver
    {
        private GenericHandler<AdministratorControlApprovalProcess> Handler { get; }

        public AdministratorControlApprovalProcessHandler()
        {
            // The handler is built with this instance as its receiver, so the After overrides
            // below belong to the same object that owns the handler.
            Handler = new GenericHandler<AdministratorControlApprovalProcess>(this);
        }

        public int Create(long approvalProcessTemplateId, ControlAreaType controlArea)
        {
            // The id from Handler.Create is narrowed to int here, so an id above int.MaxValue
            // would not fit.
            return (int)Handler.Create(new AdministratorControlApprovalProcess(approvalProcessTemplateId, controlArea));
        }

        public override void AfterCreate(object obj)
        {
            base.AfterCreate(obj);

            // The hook takes any object, so entries are logged only for approval-process records.
            if (obj is AdministratorControlApprovalProcess)
            {
                AdministratorControlApprovalProcess approvalProcess = obj as AdministratorControlApprovalProcess;
                // The control area enum is logged as its integer value, with the template id as
                // the related entity.
                new AdministratorControlChangedEventLog(AdministratorControlEventType.Added, (int)approvalProcess.ControlArea, AdministratorControlEntityType.ControlArea, approvalProcess.ApprovalProcessTemplateId).CreateInDatabase();
            }
        }

        public void Delete(AdministratorControlApprovalProcess administratorControlApprovalProcess)
        {
            Handler.Delete(administratorControlApprovalProcess);
        }

        public override void AfterDelete(object obj)
        {
            base.AfterDelete(obj);

            if (obj is AdministratorControlApprovalProcess)
            {
                AdministratorControlApprovalProcess approvalProcess = obj as AdministratorControlApprovalProcess;
                // This mirrors AfterCreate, logging Removed with the same area and template
                // values.
                new AdministratorControlChangedEventLog(AdministratorControlEventType.Removed, (int)approvalProcess.ControlArea, AdministratorControlEntityType.ControlArea, approvalProcess.ApprovalProcessTemplateId).CreateInDatabase();
            }
        }

        public AdministratorControlApprovalProcess GetFromControlArea(ControlAreaType controlArea)
        {
            // Only a record whose ControlArea column equals the given area matches, with the value
            // bound as @param1.
            return Handler.ReadSingleNullable(false, "ControlArea = @param1", controlArea);
        }

        public List<AdministratorControlApprovalProcess> ReadAll()
        {
            return Handler.ReadAll();
        }
    }
}
