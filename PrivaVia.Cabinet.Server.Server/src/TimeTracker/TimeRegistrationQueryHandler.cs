/*
 * Builds filtered reads of time registration query items with a node access restriction. Query
 * turns each filter set in its arguments into a SQL fragment with a named parameter. It joins the
 * fragments with AND and reads rows ordered by start time, up to a hit limit. The GetCustomReadSql
 * override, which the generic handler can reach as its receiver, supplies a where clause that
 * restricts rows by access to the case node.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TimeTracker;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker;

public class TimeRegistrationQueryHandler : NotificationReceiver
{
    protected static readonly ILog logger = LogManager.GetLogger(typeof(TimeRegistrationQueryHandler));

    protected GenericHandler<TimeRegistrationQueryItem> Handler { get; set; }

    /// <summary>
    /// The incoming whereClause is replaced by the access restriction. Because that restriction is
    /// built on the same cmdParams dictionary, any parameters it needs go into the read's parameter
    /// set.
    /// </summary>
    public override void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
    {
        whereClause = GetNodeAccessRestrictionForCase(cmdParams);
    }

    public TimeRegistrationQueryHandler()
    {
        Handler = new GenericHandler<TimeRegistrationQueryItem>(this);
    }

    public List<TimeRegistrationQueryItem> Query(TimeRegistrationQueryArgs args, int maxHits)
    {
        String caseNodeIdWhere = null, workerUserIdWhere = null, startEndTimeWhere = null, classificationWhere = null;

        var parameters = new Dictionary<string, object>();

        if (args.CaseNodeId != null)
        {
            caseNodeIdWhere = "CaseNodeId = @CaseNodeId";
            parameters["CaseNodeId"] = args.CaseNodeId;
        }

        if (args.WorkerUserId != null)
        {
            workerUserIdWhere = "WorkerUserId = @WorkerUserId";
            parameters["WorkerUserId"] = args.WorkerUserId;
        }

        // Dates are widened to whole days: the start becomes midnight of DateStart and the end
        // becomes 23:59:59 on DateEnd, whatever time of day was passed. When both are given, only
        // registrations lying fully inside the range match, since StartTime is tested against the
        // start and EndTime against the end.
        if (args.DateStart != null && args.DateEnd == null)
        {
            startEndTimeWhere = "@Date1 <= StartTime";
            parameters["Date1"] = args.DateStart.Value.Date;
        }
        else if (args.DateStart == null && args.DateEnd != null)
        {
            startEndTimeWhere = "EndTime <= @Date2";
            parameters["Date2"] = args.DateEnd.Value.Date
                                                  .AddHours(23)
                                                  .AddMinutes(59)
                                                  .AddSeconds(59);
        }
        else if (args.DateStart != null && args.DateEnd != null)
        {
            startEndTimeWhere = "@Date1 <= StartTime AND EndTime <= @Date2";
            parameters["Date1"] = args.DateStart.Value.Date;
            parameters["Date2"] = args.DateEnd.Value.Date
                                                  .AddHours(23)
                                                  .AddMinutes(59)
                                                  .AddSeconds(59);
        }

        // Classification -1 adds no filter, -2 selects registrations without a classification, and
        // any other value must equal ClassificationId.
        if (args.Classification == -1)
        {
        }
        else if (args.Classification == -2)
        {
            classificationWhere = "ClassificationId is null";
        }
        else
        {
            classificationWhere = "ClassificationId = @ClassificationId";
            parameters["@ClassificationId"] = args.Classification;
        }

        // Fragments for filters that were not requested stay null. The fragments are joined with
        // AND in case, worker, date and classification order.
        string whereClause = StringUtility.Utility.SmartJoin("", "", " AND ", caseNodeIdWhere, workerUserIdWhere, startEndTimeWhere, classificationWhere);

        // maxHits caps the number of rows read, and StartTime orders them.
        var list = Handler.Read(whereClause, parameters, maxHits, "StartTime");

        return list;
    }

    public TimeRegistrationQueryItem Get(long id)
    {
        return Handler.Get(id);
    }

    string GetNodeAccessRestrictionForCase(Dictionary<string, object> parameters)
    {
        // The access handler writes its SQL into the local string and may add parameters to the
        // dictionary passed by reference, keyed here on the CaseNodeId column.
        var nodeAccessHandler = new NodeBaseHandler();
        string nodeAccessSql = "";
        nodeAccessHandler.GetNodeAccesControlWhere(ref nodeAccessSql, ref parameters, "CaseNodeId");
        return nodeAccessSql;
    }
}
