/*
 * Arranges approval data as a tree for merging: a process holds its responsible party and its
 * steps, and each step holds its approvers and info recipients. Every level pairs its domain
 * object with a Hashtable of merge data. Constructors create the child lists empty, while object
 * references and MergeData tables stay null until set.
 */
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public class ApprovalProcessMergeData
    {
        public class Process
        {
            public ApprovalProcess ProcessObj { get; set; }
            public Responsible Responsible { get; set; }
            public Hashtable MergeData { get; set; }
            public IList<Step> Steps { get; set; }

            public Process()
            {
                Steps = new List<Step>();
            }
        }

        public class Responsible
        {
            public ApprovalResponsible ResponsibleObj { get; set; }
            public long DossierNodeId { get; set; }
            public Hashtable MergeData { get; set; }
        }

        public class Step
        {
            public ApprovalStep StepObj { get; set; }
            public Hashtable MergeData { get; set; }
            public IList<Approver> Approvers { get; set; }
            public IList<InfoRecipient> InfoRecipients { get; set; }

            public Step()
            {
                Approvers = new List<Approver>();
                InfoRecipients = new List<InfoRecipient>();
            }
        }

        public class Approver
        {
            /// <summary>
            /// Fully qualified because this nested Approver class hides the domain Approver type of
            /// the same name.
            /// </summary>
            public Cabinet.Server.Server.ApprovalProcess.Approver ApproverObj { get; set; }
            public Hashtable MergeData { get; set; }
        }

        public class InfoRecipient
        {
            public ApprovalInfoRecipient RecipientObj { get; set; }
            public Hashtable MergeData { get; set; }
        }
    }
}
