/*
 * Applies edits to a time registration and records each visible change as audit detail rows. Each
 * setter reads the value before and after calling the registration's own setter. Only a value that
 * actually ends up different is logged, so a rejected or unchanged edit writes nothing. The first
 * logged change creates one edit-log entry for the current user through LogId, and every later
 * detail from the same wrapper attaches to that id. The current user is resolved from the object
 * container each time it is needed.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TimeTracker;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.StringUtility;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker
{
    /// <summary>
    /// Wraps a TimeRegistration instance in such a way that the changes are logged for auditing purposes
    /// </summary>
    internal class TimeRegistrationWithLogging
    {
        /// The wrapped time registration
        private readonly TimeRegistration _registration;

        /// <summary>
        /// May stay null after creation, so the separate flag is what prevents a second log entry.
        /// </summary>
        private long? _logId;
        private bool logIdInitialized = false;

        public ICurrentUserService CurrentUserService
        {
            // Resolved on every access rather than stored.
            get => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        }

        private ICurrentUserInformation CurrentUserInformation
        {
            get => CurrentUserService.Context;
        }

        private EsdhUserInfo CurrentUserInfo
        {
            get => CurrentUserInformation.CurrentUserInfo;
        }

        public TimeRegistrationWithLogging(TimeRegistration registration)
        {
            _registration = registration;
        }

        public TimeRegistration Registration
        {
            get
            {
                return _registration;
            }
        }

        /// <summary>
        /// Created lazily, so a wrapper whose setters change nothing writes no log entry.
        /// </summary>
        private long? LogId
        {
            get
            {
                if (logIdInitialized)
                    return _logId;
                // Reached only after the first change has already been applied, so the
                // registration passed in carries the new value.
                _logId = LogDB.WriteTimeRegistrationEdited(CurrentUserInfo, Registration);
                logIdInitialized = true;
                return _logId;
            }
        }

        public void SetCaseNodeId(long caseNodeId)
        {
            // The value is read back after the setter, so the comparison reflects what the
            // registration accepted.
            long oldCaseId = Registration.CaseNodeId;
            Registration.SetCaseNodeId(caseNodeId);
            long newCaseId = Registration.CaseNodeId;
            if (!oldCaseId.Equals(newCaseId))
            {
                // Both ids are resolved in one call. An id with no case number leaves null, which
                // is logged as null.
                Dictionary<long, string> caseNumbers = new CaseHandler().GetCaseNumbers(new long[] { oldCaseId, newCaseId });
                string oldCaseNumber, newCaseNumber;
                caseNumbers.TryGetValue(oldCaseId, out oldCaseNumber);
                caseNumbers.TryGetValue(newCaseId, out newCaseNumber);
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "CaseNumber", oldCaseNumber, newCaseNumber);
            }
        }

        public void SetTime(System.DateTime startTime, System.DateTime endTime)
        {
            // The values are compared as short time and date strings, so sub-minute changes such
            // as 09:00:00 to 09:00:30 produce no detail.
            string startTimeBefore = Registration.StartTime.ToString("t");
            string endTimeBefore = Registration.EndTime.ToString("t");
            string startDateBefore = Registration.StartTime.ToString("d");
            Registration.SetTime(startTime, endTime);
            string startTimeAfter = Registration.StartTime.ToString("t");
            string endTimeAfter = Registration.EndTime.ToString("t");
            string startDateAfter = Registration.StartTime.ToString("d");
            // Only the start's date is compared. A change that moves just the end to another date
            // produces only an "End" detail, and only if its time of day changes.
            if (startDateBefore != startDateAfter)
            {
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "Date", startDateBefore, startDateAfter);
            }
            if (startTimeBefore != startTimeAfter)
            {
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "Start", startTimeBefore, startTimeAfter);
            }
            if (endTimeBefore != endTimeAfter)
            {
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "End", endTimeBefore, endTimeAfter);
            }

        }

        public void SetClassification(int? classificationId)
        {
            int? classificationBefore = Registration.ClassificationId;
            Registration.SetClassification(classificationId);
            int? classificationAfter = Registration.ClassificationId;
            if (classificationBefore != classificationAfter)
            {
                EnumTypeItemsHandler enumItemsHandler = new EnumTypeItemsHandler();
                // Classification ids are logged as item titles, and a null classification is
                // logged as null.
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "Classification", classificationBefore.HasValue ? enumItemsHandler.GetItemTitle(classificationBefore.Value): null, classificationAfter.HasValue ? enumItemsHandler.GetItemTitle(classificationAfter.Value): null);
            }
        }

        public void SetComments(string comments)
        {
            string commentsBefore = Registration.Comments;
            Registration.SetComments(comments);
            string commentsAfter = Registration.Comments;
            if (commentsBefore != commentsAfter)
            {
                // Both values are shortened to 100 characters with "..." before logging.
                LogDB.ArchiveLogDetails(LogId, "TimeRegistration", "Comments", commentsBefore.Truncate(100, "..."), commentsAfter.Truncate(100, "..."));
            }
        }
    }
}
