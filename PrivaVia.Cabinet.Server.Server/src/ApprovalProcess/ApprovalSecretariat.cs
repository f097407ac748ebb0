/*
 * Stores and changes the per-step secretariat record of an approval process, and the
 * synchronization reports attached to it. ApprovalSecretariat is the mapped row; its methods only
 * set fields. ApprovalSecretariatHandler gives callers one method per action, and almost every
 * method follows the same cycle: load the row by id with a lock, throw if it is missing, call one
 * entity method, write the row back, and often return the before and after values. Sync reports
 * are separate rows that point back to a secretariat by id and can be marked handled. An app
 * setting that can switch off desktop push events for secretariat actions is also declared here.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Utility;
using log4net;
using CuttingEdge.Conditions;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    /// <summary>
    /// Mapped row for one secretariat. CurrentLocation follows the handled item through
    /// BeforeManager, OnManager and AfterManager, and None clears it. The five FastTrack flags are
    /// independent switches that SetFastTrack sets one at a time.
    /// </summary>
    [Relation("ApprovalSecretariat")]
    public class ApprovalSecretariat
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public DateTime? Deadline { get; protected set; }
        public int? Flag { get; protected set; }
        public SecretariatLocation CurrentLocation { get; protected set; }
        public bool FastTrackRelease { get; protected set; }
        public bool FastTrackApprove { get; protected set; }
        public bool FastTrackReturn { get; protected set; }
        public bool FastTrackSee { get; protected set; }
        public bool FastTrackResume { get; protected set; }

        public ApprovalSecretariat()
        { }

        /// <summary>
        /// Only a secretariat created for the current step starts at BeforeManager. Otherwise
        /// CurrentLocation keeps the enum's default value.
        /// </summary>
        public ApprovalSecretariat(bool currentStep)
        {
            if(currentStep) 
                CurrentLocation = SecretariatLocation.BeforeManager;
        }

        public void SetSecretariatFlag(int? flagId)
        {
            Flag = flagId;
        }

        public void SetSecretariatDeadline(DateTime? deadline)
        {
            Deadline = deadline;
        }

        public void ReleaseToManager()
        {
            CurrentLocation = SecretariatLocation.OnManager;
        }

        public void RetractFromManager()
        {
            CurrentLocation = SecretariatLocation.BeforeManager;
        }

        public void BackFromManager()
        {
            CurrentLocation = SecretariatLocation.AfterManager;
        }

        public void ResetSecretariatLocation()
        {
            CurrentLocation = SecretariatLocation.None;
        }

        public void SetSecretariatLocationToBefore()
        {
            CurrentLocation = SecretariatLocation.BeforeManager;
        }

        /// <summary>
        /// Writes FastTrackOptionValue into the one flag that matches the option. An option that no
        /// case matches leaves every flag unchanged.
        /// </summary>
        public void SetFastTrack(SetFastTrackArgs args)
        {
            switch (args.FastTrackOption)
            {
                case FastTrackOption.Release:
                    FastTrackRelease = args.FastTrackOptionValue;
                    break;
                case FastTrackOption.Approve:
                    FastTrackApprove = args.FastTrackOptionValue;
                    break;
                case FastTrackOption.Return:
                    FastTrackReturn = args.FastTrackOptionValue;
                    break;
                case FastTrackOption.Resume:
                    FastTrackResume = args.FastTrackOptionValue;
                    break;
                case FastTrackOption.See:
                    FastTrackSee = args.FastTrackOptionValue;
                    break;
            }
        }

    }

    /// <summary>
    /// Every state change goes through a locked read followed by Update, so changes are made
    /// against the stored row and not against a cached copy.
    /// </summary>
    public class ApprovalSecretariatHandler
    {
        private readonly GenericHandler<ApprovalSecretariat> Handler;
        private readonly GenericHandler<ApprovalSecretariatSyncReport> SyncReportHandler;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalSecretariatHandler));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        
        public ApprovalSecretariatHandler()
        {
            Handler = new GenericHandler<ApprovalSecretariat>();
            SyncReportHandler = new GenericHandler<ApprovalSecretariatSyncReport>();
        }

        #region Manipulation of secretariat state

        /// <summary>
        /// Returns the new auto-increment id, which callers keep to address this secretariat later.
        /// </summary>
        public long Create(bool currentStep)
        {
            return (long)Handler.Create(new ApprovalSecretariat(currentStep));
        }

        public (int? flagIdBefore, int? flagIdAfter) SetSecretariatFlag(long secretariatId, int? flagId)
        {
            // The second argument asks for a locked read, the same useLock flag that
            // ApprovalStepHandler.Read passes through. A missing row is reported as an update by
            // another user.
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            var flagIdBefore = secretariat.Flag;
            secretariat.SetSecretariatFlag(flagId);
            Handler.Update(secretariat);
            // Returns the old and the new flag together, so a caller can report the change. For
            // example, a null flag set to 3 returns (null, 3).
            return (flagIdBefore, secretariat.Flag);
        }

        public (DateTime? deadlineBefore, DateTime? deadlineAfter) SetSecretariatDeadline(long secretariatId, DateTime? deadline)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if(secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            var deadlineBefore = secretariat.Deadline;
            secretariat.SetSecretariatDeadline(deadline);
            Handler.Update(secretariat);
            return (deadlineBefore, secretariat.Deadline);
        }

        /// <summary>
        /// Releasing moves the location to OnManager from whatever it was before. For example, a
        /// secretariat at BeforeManager returns (BeforeManager, OnManager).
        /// </summary>
        public (SecretariatLocation locationBefore, SecretariatLocation currentLocation) ReleaseToManager(long secretariatId)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            var locationBefore = secretariat.CurrentLocation;
            secretariat.ReleaseToManager();
            Handler.Update(secretariat);
            return (locationBefore, secretariat.CurrentLocation);
        }

        public (SecretariatLocation locationBefore, SecretariatLocation currentLocation) RetractFromManager(long secretariatId)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            var locationBefore = secretariat.CurrentLocation;
            secretariat.RetractFromManager();
            Handler.Update(secretariat);
            return (locationBefore, secretariat.CurrentLocation);
        }

        /// <summary>
        /// Unlike release and retract, this returns nothing. The location always ends at
        /// AfterManager.
        /// </summary>
        public void BackFromManager(long secretariatId)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            secretariat.BackFromManager();
            Handler.Update(secretariat);
        }

        public void ResetSecretariatLocation(long secretariatId)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            secretariat.ResetSecretariatLocation();
            Handler.Update(secretariat);
        }

        /// <summary>
        /// With FastTrackRelease set, the step skips the waiting position and goes straight to
        /// OnManager. Without it, the step waits at BeforeManager. For example, FastTrackRelease
        /// true returns a location of OnManager.
        /// </summary>
        public void SetSecretariatLocationToBeforeOrReleaseToManager(long secretariatId)
        {
            var secretariat = Handler.Get(secretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            if (secretariat.FastTrackRelease)
            {
                secretariat.ReleaseToManager();
                Handler.Update(secretariat);
            }
            else
            {
                secretariat.SetSecretariatLocationToBefore();
                Handler.Update(secretariat);
            }
            
        }

        public (bool fastTrackBefore, bool fastTrackAfter) SetFastTrack(SetFastTrackArgs args)
        {
            var secretariat = Handler.Get((long?)args.SecretariatId, true);
            if (secretariat == null)
                throw new UpdatedByAnotherUserException(_("Cannot find secreteriat for the manager"));
            // Reads the flag that the option addresses. Approve, Release, Return and Resume each
            // pick their own flag, and every other option falls through to FastTrackSee. The same
            // chain runs again after the update, so the pair shows the real effect: option Return
            // with a stored false and a value of true gives (false, true).
            var fastTrackBefore = args.FastTrackOption == FastTrackOption.Approve ? secretariat.FastTrackApprove : args.FastTrackOption == FastTrackOption.Release ? secretariat.FastTrackRelease : args.FastTrackOption == FastTrackOption.Return ? secretariat.FastTrackReturn : args.FastTrackOption == FastTrackOption.Resume ? secretariat.FastTrackResume : secretariat.FastTrackSee;
            secretariat.SetFastTrack(args);
            Handler.Update(secretariat);
            var fastTrackAfter = args.FastTrackOption == FastTrackOption.Approve ? secretariat.FastTrackApprove : args.FastTrackOption == FastTrackOption.Release ? secretariat.FastTrackRelease : args.FastTrackOption == FastTrackOption.Return ? secretariat.FastTrackReturn : args.FastTrackOption == FastTrackOption.Resume ? secretariat.FastTrackResume : secretariat.FastTrackSee;
            return (fastTrackBefore, fastTrackAfter);
        }
        #endregion

        #region Read, delete secretariat

        /// <summary>
        /// Loads the secretariats whose Id is in the list, in a single call to the generic handler.
        /// The arguments 1000 and "Id" are passed to it unchanged.
        /// </summary>
        public List<ApprovalSecretariat> GetSecretariatsFromIds(List<long> secretariatIds)
        {
            return Handler.ReadFromIds(secretariatIds, "Id", 1000, "Id");
        }

        /// <summary>
        /// Deletes one id at a time through separate calls. An empty sequence deletes nothing.
        /// </summary>
        public void DeleteByIds(IEnumerable<long> secretariatIds)
        {
            foreach (var secretariatId in secretariatIds)
            {
                Handler.DeleteById(secretariatId);
            }
        }
        #endregion
        #region SyncReportDosssier

        /// <summary>
        /// Fails on a null actor or an actor without a secretariat id before any row is written.
        /// The report then records the secretariat id and the dossier node, and Handled starts as
        /// false.
        /// </summary>
        public void AddSyncReportDossier(ISecretariatActor actor, long reportDossierNodeId)
        {
            Condition.Requires(actor, "actor").IsNotNull();
            Condition.Requires(actor.SecretariatId, "actor.SecreatariatId").IsNotNull();
            SyncReportHandler.Create(new ApprovalSecretariatSyncReport(actor.SecretariatId.Value, reportDossierNodeId));
        }

        /// <summary>
        /// Marks a report as handled only when it belongs to the caller's secretariat. A
        /// SecretariatId of null never equals the stored long, so that case is also rejected as a
        /// mismatch.
        /// </summary>
        public void SetSyncReportHandled(long syncReportId, ISecretariatActor secretariat)
        {
            var syncReport = SyncReportHandler.Get(syncReportId, true);
            if (syncReport == null)
                throw new UIApplicationException(_("Cannot find synchronization report"));
            if (syncReport.ApprovalSecretariat_Id != secretariat.SecretariatId)
                throw new UIApplicationException(_("Synchronization report does not match secretariat"));
            syncReport.SetHandled();
            SyncReportHandler.Update(syncReport);
        }

        /// <summary>
        /// Returns every report for the secretariat, handled or not. The caller filters on Handled
        /// when needed.
        /// </summary>
        public List<ApprovalSecretariatSyncReport> GetSyncReportsForSecretariat(long secretariatId)
        {
            return SyncReportHandler.Read("ApprovalSecretariat_Id = @param1", secretariatId);
        }
        #endregion

    }

    public static class ApprovalSecretariatSignalRAppSettings
    {
        /// <summary>
        /// Defaults to false, so push events are sent unless the setting is turned on. The list
        /// assigns the setting to the SignalR and Case groups.
        /// </summary>
        public static readonly DBAppSetting<bool> DisableDesktopPushOfApprovalSecretariatEvents = new(
            nameof(DisableDesktopPushOfApprovalSecretariatEvents), false,
            "Disables dispatch of SignalR push-events for approval secretariat actions to the F2 Desktop client",
            34,
            new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.SignalR, DBAppSettingGroupEnum.Case });
    }

    /// <summary>
    /// Stored link between a secretariat and a dossier node that holds a synchronization report.
    /// </summary>
    [Relation("ApprovalSecretariatSyncReport")]
    public class ApprovalSecretariatSyncReport
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long ApprovalSecretariat_Id { get; protected set; }
        public long SyncReportDossierNodeId { get; protected set; }
        /// <summary>
        /// The title is not stored on this row. Each read fetches it by SQL from the
        /// esdhdossierbase row whose nodeid matches SyncReportDossierNodeId. The created date below
        /// is fetched the same way.
        /// </summary>
        [Mapping(Field.Derived, Sql = @"select Title from esdhdossierbase where nodeid=SyncReportDossierNodeId")]
        public string SyncReportDossierTitle { get; protected set; }
        [Mapping(Field.Derived, Sql = @"select CreatedDate from esdhdossierbase where nodeid=SyncReportDossierNodeId")]
        public DateTime SyncReportDossierCreatedDate { get; protected set; }
        public Boolean Handled { get; protected set; }

        public ApprovalSecretariatSyncReport()
        { }

        public ApprovalSecretariatSyncReport(long secretariatId, long syncReportDossierNodeId)
        {
            ApprovalSecretariat_Id = secretariatId;
            SyncReportDossierNodeId = syncReportDossierNodeId;
        }

        public void SetHandled()
        {
            Handled = true;
        }

        /// <summary>
        /// Copies the stored and derived fields into the transfer object. The derived title and
        /// date only hold values on rows loaded from the database.
        /// </summary>
        public ApprovalSecretariatSyncReportDTO ToDTO()
        {
            return new ApprovalSecretariatSyncReportDTO()
            {
                SecretariatId = ApprovalSecretariat_Id, 
                CreatedDate = SyncReportDossierCreatedDate, 
                DossierNodeId = SyncReportDossierNodeId, 
                DossierTitle = SyncReportDossierTitle, 
                Handled = Handled, 
                SyncReportId = Id
            };
        }
    }
}
