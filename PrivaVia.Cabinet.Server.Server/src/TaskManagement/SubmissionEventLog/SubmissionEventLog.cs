using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;

using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.SubmissionEventLog
{
    /// <summary>
    /// Rows live in the SubmissionEventLog table and link to the base event log row through
    /// EventLogId. NodeId is the column that GetLogEntriesForNodeId filters on.
    /// </summary>
    [Serializable]
    [Relation("SubmissionEventLog", BaseTypeRelationColumn = "EventLogId")]
    public class SubmissionEventLog : EventLogBase
    {

        /// <summary>
        /// Gets or sets the NodeId
        /// </summary>
        /// <value>The NodeId.</value>
        public long NodeId { get; set; }

        /// <summary>
        /// Gets or sets the IpAddress of the user logging on
        /// </summary>
        /// <value>The IpAddress.</value>
        public string IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the UserAgent informations 
        /// </summary>
        /// <value>The UserAgent.</value>
        public string UserAgent { get; set; }

        /// <summary>
        /// Gets or sets the Identity
        /// </summary>
        /// <value>The Identity.</value>
        public string Identity { get; set; }

        /// <summary>
        /// Gets or sets the submission key (optional)
        /// </summary>
        /// <value>The submission key.</value>
        public string SubmissionKey { get; set; }

        /// <summary>
        /// Gets or sets the referring URL (if any)
        /// </summary>
        /// <value>Url of referring page</value>
        public string UrlReferrer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubmissionEventLog"/> class.
        /// </summary>
        public SubmissionEventLog() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubmissionEventLog"/> class.
        /// </summary>
        /// <param name="transactionId">
        /// The transaction Id. The TransactionId is especially relevant for events 
        /// that is part of a chain of events (In most cases is this not the case).
        /// Normellay use the current TransactionId.
        /// </param>
        /// <param name="nodeId">
        /// The node id
        /// </param>
        /// <param name="ipAddress">
        /// The ip address
        /// </param>
        /// <param name="userAgent">
        /// The user agent.
        /// </param>
        /// <param name="identity">
        /// The identity of submission user (if any)
        /// </param>
        public SubmissionEventLog(Guid? transactionId, long nodeId, string ipAddress, string userAgent, string identity, string submissionKey, string urlReferrer)
            : base(transactionId, EventLogDTO.EventLogTypes.Submission, null)
        {

            // The event type is always Submission for this class. Every other value is stored
            // as passed in, including null for the optional identity, submission key and referrer.
            NodeId = nodeId;
            IpAddress = ipAddress;
            UserAgent = userAgent;
            Identity = identity;
            SubmissionKey = submissionKey;
            UrlReferrer = urlReferrer;
        }

    }
}
