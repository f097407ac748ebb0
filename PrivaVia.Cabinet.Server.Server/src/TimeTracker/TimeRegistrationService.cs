/*
 * Runs the time-tracking operations for the current user on top of a write handler, a query
 * handler and a history log reader. Save merges near-adjacent slices for the same case and
 * classification and cuts the result at day boundaries. It then either extends the user's latest
 * registration when a slice continues it exactly, or creates a new one unless an identical one
 * exists. Update and delete refuse rows owned by another user, and update also rejects stale edits
 * by comparing LastUpdated. Queries are capped by a configured hit limit, with one extra row
 * requested to detect truncation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TimeTracker;
using log4net;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker;

public class TimeRegistrationService
{
    protected TimeRegistrationHandler WriteHandler;
    protected TimeRegistrationQueryHandler QueryHandler;
    TimeRegistrationLogReader LogReader;
    /// <summary>
    /// The setting is in seconds and is read once. Compaction merges two slices when the gap from
    /// the first slice's end to the second slice's start is below this value.
    /// </summary>
    protected static readonly TimeSpan AllowedRegistrationSpacing = TimeSpan.FromSeconds(TimeTrackerAppSettings.AllowedRegistrationSpacing);
    /// <summary>
    /// Localizes user-facing text; the underscore is used as a call for the stale-edit message and
    /// the delete description.
    /// </summary>
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    public Product.F2.Common.CurrentUser.ICurrentUserService CurrentUserService => ObjectContainer
	.PrivaViaInstance
	.Resolve<Product.F2.Common.CurrentUser.ICurrentUserService>();

    protected Product.F2.Common.CurrentUser.ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    protected EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        
        
    private static readonly ILog Logger = LogManager.GetLogger(typeof(TimeRegistrationService));

    public TimeRegistrationService()
    {
        // The write handler receives the user info at construction, so the current user service
        // must already resolve when this service is created.
        WriteHandler = new TimeRegistrationHandler(CurrentUserInfo);
        QueryHandler = new TimeRegistrationQueryHandler();
        LogReader = new TimeRegistrationLogReader();
    }

    public void Save(SaveTimeRegistrationArgs args)
    {
        // Compacting runs before splitting, so merged slices that cross midnight are still cut per
        // day.
        IEnumerable<TimeRegistrationArgs> compactedRegistrations = CompactRegistrations(args.Registrations);
        var registrations = SplitRegistrationsIntoSeparateDays(compactedRegistrations).ToList();

        Logger.DebugFormat("Saving {0} registration(s)", registrations.Count());

        foreach (TimeRegistrationArgs registration in registrations)
        {
            // The latest row is looked up again for each slice, so an extension made for one slice
            // is seen when the next slice of the same case is checked. For example, a stored row
            // ends at 10:00 and a slice from 10:00 to 10:30 with the same classification arrives:
            // the row is extended to 10:30 and no new row is created.
            TimeRegistration latest = WriteHandler.GetLatest(registration.CaseNodeId, CurrentUserInformation.CurrentUserId);

            if (latest != null && latest.ClassificationId == registration.ClassificationId && latest.EndTime == registration.StartTime)
            {
                latest.Extend(registration.EndTime);
                WriteHandler.Update(latest);
            }
            else
            {
                var newRegistration =
                    new TimeRegistration(
                        CurrentUserInformation.CurrentUserId,
                        registration.CaseNodeId,
                        registration.ClassificationId,
                        registration.StartTime,
                        registration.EndTime,
                        registration.Comments);

                WriteHandler.CreateIfNoSimilarRegistration(newRegistration);
            }
        }
    }

    public List<TimeRegistrationQueryItem> CreateRegistration(CreateRegistrationArgs args)
    {
        Condition.Requires(args).IsNotNull();
        Condition.Requires(args.Registration).IsNotNull();
        
        Logger.DebugFormat("Creating registration for case with nodeid {0}", args.Registration.CaseNodeId);

        // One requested registration becomes several rows when it spans midnight. Each row is
        // created, logged and returned as a query item.
        IEnumerable<TimeRegistrationArgs> registrations = SplitRegistrationsIntoSeparateDays(new [] { args.Registration });
        int currentUserId = CurrentUserInformation.CurrentUserId;

        var returnList = new List<TimeRegistrationQueryItem>();

        foreach (TimeRegistrationArgs r in registrations)
        {
            var registration = new TimeRegistration(currentUserId, r.CaseNodeId, r.ClassificationId, r.StartTime, r.EndTime, r.Comments);
            long id = WriteHandler.CreateIfNoSimilarRegistration(registration);
            
            LogDB.WriteTimeRegistrationCreated(CurrentUserInfo, registration);

            TimeRegistrationQueryItem queryItem = QueryHandler.Get(id);
            // A null query item is left out of the returned list.
            if (queryItem != null) returnList.Add(queryItem);
        }

        return returnList;
    }

    public TimeRegistrationQueryItem UpdateSingleRegistration(UpdateSingleRegistrationArgs args)
    {
        Condition.Requires(args).IsNotNull();
        Condition.Requires(args.Id).IsGreaterThan(0);
        Condition.Requires(args.CaseNodeId).IsGreaterThan(0);

        Logger.DebugFormat("Updating time registration with Id={0}", args.Id);

        // The row is fetched with the lock flag set before the ownership check, the staleness
        // check and the update.
        TimeRegistration registration = WriteHandler.Get(args.Id, true);

        if (registration == null)
            throw new ApplicationException(
                string.Format("Unable to find time registration with id {0}", args.Id));

        if (registration.WorkerUserId != CurrentUserInformation.CurrentUserId)
            throw new AccessDeniedException("You are not allowed to edit the time registrations for another user.",true,true);

        // Both stamps are cut to whole seconds. The edit is refused only when the stored row is
        // newer than the version the client started from; equal stamps pass.
        if (args.LastUpdated.TruncateMilliseconds() < registration.LastUpdated.TruncateMilliseconds())
            throw new NonCriticalServerException(_("This registration has been updated since you started editing it. Your changes are not saved."));


        // Changes are applied through this wrapper, and the registration it holds is what gets
        // written.
        var reg2 = new TimeRegistrationWithLogging(registration);

        reg2.SetCaseNodeId(args.CaseNodeId);
        reg2.SetTime(args.StartTime, args.EndTime);
        reg2.SetComments(args.Comments);
        reg2.SetClassification(args.Classification);

        WriteHandler.Update(reg2.Registration);

        // The row is read back through the query handler so the caller receives it in its query
        // form.
        TimeRegistrationQueryItem result = QueryHandler.Get(registration.Id);

        return result;
    }

    public void DeleteRegistration(DeleteRegistrationArgs args)
    {
        Condition.Requires(args).IsNotNull();

        Logger.DebugFormat("Deleting time registration with id={0}", args.Id);

        // An unknown id is ignored, so deleting a row that no longer exists returns without error.
        TimeRegistration registration = WriteHandler.Get(args.Id, true);
        if (registration != null) 
        {
            if (registration.WorkerUserId != CurrentUserInformation.CurrentUserId)
            {
                throw new AccessDeniedException("You are not allowed to delete the time registrations for another user.", true, true);
            }

            WriteHandler.Delete(registration);
            LogDB.WriteTimeRegistrationDeleted(CurrentUserInfo, registration, GetDescriptionForLogDelete(registration));
        }
    }

    public List<ArchiveLogEntry> GetHistory(GetTimeRegistrationHistoryArgs args)
    {
        Condition.Requires(args).IsNotNull();
        Condition.Requires(args.TimeRegistrationId).IsGreaterThan(0);

        TimeRegistrationQueryItem queryItem = QueryHandler.Get(args.TimeRegistrationId);
        // A null query item is reported as access denied rather than as not found.
        if (queryItem == null) throw new AccessDeniedException("No access to see history for the timeregistration.", true, true);

        List<ArchiveLogEntry> log = LogReader.GetHistory(args.TimeRegistrationId);
        return log;
    }


    string GetDescriptionForLogDelete(TimeRegistration registration)
    {
        string classification = null;

        // Without a classification, the last placeholder receives null.
        if (registration.ClassificationId.HasValue)
        {
            var cteh = new EnumTypeItemsHandler();
            classification = cteh.GetItemTitle(registration.ClassificationId.Value);
        }

        string description = _("Date: {0}, Start: {1}, End: {2}, Classification: {3}",
                                registration.StartTime.ToString("d"),
                                registration.StartTime.ToString("t"),
                                registration.EndTime.ToString("t"),
                                classification);

        return description;
    }

    public TimeRegistrationQueryDTO QueryRegistrations(TimeRegistrationQueryArgs args)
    {
        bool maxHitsExceeded = false;

        int maxHits = TimeTrackerAppSettings.MaxHitsForTimeRegistrationQuery;

        bool shouldLogIfMaxHitsExceeded = false; 

        // A limit of zero or below passes maxHits through unchanged and turns off the exceeded
        // check. Otherwise one extra row is requested: with a setting of 100, asking for 101 and
        // getting 101 back means more rows exist, so the extra row is dropped and the flag is set.
        if (maxHits > 0)
        {
            maxHits++; // To track if max hits are exceeded
            shouldLogIfMaxHitsExceeded = true;
        } 
        
        List<TimeRegistrationQueryItem> registrations = QueryHandler.Query(args, maxHits);
        
        if (shouldLogIfMaxHitsExceeded && registrations.Count == maxHits)
        {
            maxHitsExceeded = true;
            registrations.RemoveAt(registrations.Count - 1);
        }

        // The total is the sum of end minus start, in ticks, over the returned rows only, after
        // any extra row has been removed.
        return new TimeRegistrationQueryDTO
        { 
            Registrations = registrations.ToArray(), 
            TotalDurationTicks = registrations.Sum(r => (r.EndTime - r.StartTime).Ticks),
            MaximumNumberOfHitsExceeded = maxHitsExceeded
        };
    }

    public IEnumerable<TimeRegistrationArgs> CompactRegistrations(IEnumerable<TimeRegistrationArgs> registrations)
    {
        // LINQ's OrderBy is stable, so the second OrderBy makes CaseNodeId the main key while
        // keeping StartTime order within each case. The merge compares only neighbouring items, so
        // it needs each case's slices next to each other.
        return CompactRegistrations(null, registrations.OrderBy(r => r.StartTime).OrderBy(r => r.CaseNodeId));
    }

    /// <summary>
    /// first is the slice being grown and registrations is what remains. Each call takes the next
    /// item and either folds it into first or emits first and continues from that item.
    /// </summary>
    private IEnumerable<TimeRegistrationArgs> CompactRegistrations(TimeRegistrationArgs first, IEnumerable<TimeRegistrationArgs> registrations)
    {
        TimeRegistrationArgs second = registrations.FirstOrDefault();

        if (first == null && second == null) return Enumerable.Empty<TimeRegistrationArgs>();
        if (first == null) return CompactRegistrations(second, registrations.Skip(1));
        if (second == null) return new[] { first };

        // Example with a 60 second spacing: 10:00 to 10:05 and 10:05:30 to 10:20 on the same case
        // and classification have a 30 second gap, so they merge into 10:00 to 10:20. An
        // overlapping slice gives a negative gap, so it also merges, and the later end time is
        // kept.
        if (first.CaseNodeId == second.CaseNodeId
            && first.ClassificationId == second.ClassificationId
            && second.StartTime - first.EndTime < AllowedRegistrationSpacing)
        {
            return CompactRegistrations(
                new TimeRegistrationArgs 
                { 
                    CaseNodeId = first.CaseNodeId, 
                    ClassificationId = first.ClassificationId, 
                    StartTime = first.StartTime, 
                    EndTime = second.EndTime > first.EndTime ? second.EndTime : first.EndTime
                },
                registrations.Skip(1));
        }

        // Union joins first with the compacted rest and drops items that compare equal under the
        // argument type's equality.
        return new[] { first }.Union(CompactRegistrations(second, registrations.Skip(1)));
    }

    private IEnumerable<TimeRegistrationArgs> SplitRegistrationsIntoSeparateDays(IEnumerable<TimeRegistrationArgs> registrations)
    {
        foreach (TimeRegistrationArgs r in registrations)
        {
            // Slices that start and end on the same date pass through unchanged.
            if (r.StartTime.Date == r.EndTime.Date)
            {
                yield return r;
                continue;
            }

            // Each day piece ends at 23:59:59. For example, 22:00 on one day to 02:00 two days
            // later gives 22:00 to 23:59:59, then a full middle day from 00:00 to 23:59:59, then
            // 00:00 to 02:00 on the last day.
            yield return new TimeRegistrationArgs
            {
                CaseNodeId = r.CaseNodeId,
                ClassificationId = r.ClassificationId,
                StartTime = r.StartTime,
                EndTime = r.StartTime.Date.Add(new TimeSpan(23, 59, 59))
            };

            // This counts the whole days strictly between the start and end dates: the date
            // difference minus one, so zero when the end falls on the next day.
            int numberOfCompleteDaysBetweenStartAndEnd = (int)Math.Floor(r.EndTime.Date.Subtract(r.StartTime.Date).TotalDays) - 1;

            for (int i = 1; i <= numberOfCompleteDaysBetweenStartAndEnd; i++)
            {
                DateTime start = r.StartTime.Date.AddDays(i);
                DateTime end = start.Add(new TimeSpan(23, 59, 59));

                yield return new TimeRegistrationArgs
                {
                    CaseNodeId = r.CaseNodeId,
                    ClassificationId = r.ClassificationId,
                    StartTime = start,
                    EndTime = end
                };
            }

            // The final piece runs from midnight of the end date, so an end exactly at midnight
            // gives a piece of zero length.
            yield return new TimeRegistrationArgs
            {
                CaseNodeId = r.CaseNodeId,
                ClassificationId = r.ClassificationId,
                StartTime = r.EndTime.Date,
                EndTime = r.EndTime
            };
        }
    }
}
