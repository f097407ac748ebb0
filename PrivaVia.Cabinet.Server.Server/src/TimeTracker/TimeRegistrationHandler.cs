/*
 * Reads and writes time registration rows through a generic data handler that is given this object
 * as its notification receiver. The BeforeCreate and BeforeUpdate overrides stamp the last-updated
 * time, cut to whole seconds. CreateIfNoSimilarRegistration and GetLatest add lookups by case and
 * worker on top of plain create, get, update and delete.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker;

public class TimeRegistrationHandler : NotificationReceiver
{
    protected EsdhUserInfo CurrentUser { get; set; }
        
    protected GenericHandler<TimeRegistration> Handler { get; set; }

    public override void BeforeCreate(object obj)
    {
        base.BeforeCreate(obj);

        var timeregistration = (TimeRegistration)obj;
        // Milliseconds are dropped so the stored stamp matches the truncated value the service
        // compares against when it checks for stale edits.
        timeregistration.SetLastUpdated(DateTime.Now.TruncateMilliseconds());
    }

    public override void BeforeUpdate(object obj, object original)
    {
        base.BeforeUpdate(obj, original);

        var timeregistration = (TimeRegistration)obj;
        timeregistration.SetLastUpdated(DateTime.Now.TruncateMilliseconds());
    }

    public TimeRegistrationHandler(EsdhUserInfo currentUser)
    {
        CurrentUser = currentUser;
        Handler = new GenericHandler<TimeRegistration>(this);
    }

    /// <summary>
    /// Creates an object
    /// </summary>
    /// <returns>The id of the created object</returns>
    public long Create(TimeRegistration registration)
    {
        return (long)Handler.Create(registration);
    }

    /// <summary>
    /// Creates an object if there isn't a similar object already created (a duplicate)
    /// </summary>
    public long CreateIfNoSimilarRegistration(TimeRegistration registration)
    {
        // A duplicate means the same case, worker, start and end. Classification and comments are
        // not compared, so an existing row that differs only in those still counts as a match and
        // its id is returned.
        const string whereClause = @"CaseNodeId = @CaseNodeId 
                       and WorkerUserId = @WorkerUserId
                       and StartTime = @StartTime
                       and EndTime = @EndTime";

        var parameters = new Dictionary<string, object>();
        parameters["CaseNodeId"] = registration.CaseNodeId;
        parameters["WorkerUserId"] = registration.WorkerUserId;
        parameters["StartTime"] = registration.StartTime;
        parameters["EndTime"] = registration.EndTime;

        var result = Handler.Read(whereClause, parameters);

        // If several rows match, the first returned id is used and nothing is created.
        if (result.Any()) return result.First().Id;
        return Create(registration);
    }

    public TimeRegistration GetLatest(long caseNodeId, int workerUserId)
    {
        // Ordering by EndTime descending with a single result gives the registration that ends
        // latest for this case and worker.
        var results = Handler.Read(
            whereClause: "CaseNodeId = @CaseNodeId AND WorkerUserId=@WorkerUserId", 
            parameters: new { caseNodeId, workerUserId}, 
            maxResults: 1,
            orderBy: "EndTime DESC");

        // No registration yet for this case and worker yields null rather than an exception.
        if (results.Count == 0) return null;
        return results[0];
    }

    public TimeRegistration Get(long id, bool useLock = false)
    {
        return Handler.Get(id, useLock);
    }

    /// <summary>
    /// Update an object
    /// </summary>
    public void Update(TimeRegistration r)
    {
        Handler.Update(r);
    }

    /// <summary>
    /// Delete an object
    /// </summary>
    public void Delete(TimeRegistration r)
    {
        Handler.Delete(r);
    }
}
