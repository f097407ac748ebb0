/*
 * Records which dossier fields a case-help step should change and the new values, built up through
 * WithChanges. Each private setter turns on its changed flag and stores a value only when its
 * condition holds. Flags are set but never cleared, so repeated WithChanges calls on one instance
 * add to what is already there.
 */
using System;

namespace PrivaVia.Product.F2.Common.CaseHelp
{
    [Serializable]
    public class AppliedCaseHelpChanges
    {
        public bool ForceDisableCaseHelp { get; set; }

        public bool AccessTypeChanged { get; set; }
        public bool ArchivedChanged { get; set; }
        public bool LetterDateChanged { get; set; }
        public bool CaseChanged { get; set; }
        public F2Dossier.AccessTypes NewAccessType { get; set; }
        public bool NewArchived { get; set; }
        public DateTime NewLetterDate { get; set; }

        /// <summary>
        /// Any leaves out StatusChanged and ForceDisableCaseHelp, so a change that only sets the
        /// status reports false.
        /// </summary>
        public bool Any => AccessTypeChanged || ArchivedChanged || LetterDateChanged || CaseChanged;

        public bool StatusChanged { get; set; }

        public DossierStatusTypes Status { get; set; }

        public SimpleCase NewCase { get; set; }

        private void SetAccessType(F2Dossier.AccessTypes accessType)
        {
            AccessTypeChanged = true;
            NewAccessType = accessType;
        }

        private void SetAccessTypeUnit(bool onCondition)
        {
            if (onCondition)
                SetAccessType(F2Dossier.AccessTypes.Unit);
        }

        private void SetAccessTypeAll(bool onCondition)
        {
            if (onCondition)
                SetAccessType(F2Dossier.AccessTypes.All);
        }

        private void SetStatus(DossierStatusTypes status)
        {
            StatusChanged = true;
            Status = status;
        }

        private void SetStatusClosed(bool onCondition)
        {
            if (onCondition)
                SetStatus(DossierStatusTypes.Closed);
        }

        private void SetStatusInProgress(bool onCondition)
        {
            if (onCondition) 
                SetStatus(DossierStatusTypes.InProgress);
        }

        private void SetArchived(bool onCondition)
        {
            if (onCondition)
            {
                ArchivedChanged = true;
                // Archiving can only be switched on here; NewArchived is never set to false.
                NewArchived = true;
            }
        }

        private void SetLetterDate(bool onCondition)
        {
            if (onCondition)
            {
                LetterDateChanged = true;
                // Local clock time at the moment WithChanges runs, not a date passed in.
                NewLetterDate = DateTime.Now;
            }
        }

        private void SetCase(SimpleCase @case)
        {
            // A null case leaves CaseChanged and any earlier NewCase as they were.
            if (@case == null)
                return;
            CaseChanged = true;
            NewCase = @case;
        }

        public AppliedCaseHelpChanges WithChanges(
            bool setAccessTypeUnit,
            bool setAccessTypeAll,
            bool setArchived,
            SimpleCase setCase,
            bool setLetterDate,
            bool setStatusClosed,
            bool setStatusInProgress)
        {
            // Order matters: when both access flags are true, All is applied second and wins, and
            // in the same way InProgress overrides Closed for the status.
            SetAccessTypeUnit(setAccessTypeUnit);
            SetAccessTypeAll(setAccessTypeAll);
            SetArchived(setArchived);
            SetCase(setCase);
            SetLetterDate(setLetterDate);
            SetStatusClosed(setStatusClosed);
            SetStatusInProgress(setStatusInProgress);
            // Returns the same mutated instance, so the call can be chained onto a constructor.
            return this;
        }
    }
}
