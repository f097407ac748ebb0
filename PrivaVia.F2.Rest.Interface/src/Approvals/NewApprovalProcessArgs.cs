/*
 * Input for creating an approval process; with no XmlRoot, its root namespace depends on how the
 * serializer is created.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Approvals
{
    public class NewApprovalProcessArgs
    {
		public long? ApprovalProcessTemplate_Id { get; set; }
        public string ApprovalProcessTemplate_ExternalId { get; set; }
        public DateTime? Deadline { get; set; }
        public string ApprovalTypeId { get; set; }

		/// <summary>
		/// Nullable so it can be left unset, while AutoStart falls back to false.
		/// </summary>
		public bool? Urgent { get; set; }
		public List<NewApprovalProcessStepArgs> Steps { get; set; }
        public bool AutoStart { get; set; }
    }
}
