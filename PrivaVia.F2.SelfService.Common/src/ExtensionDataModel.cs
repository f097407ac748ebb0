/*
 * Combines a submission's base data with process title, creation date, optional deadline,
 * submission URL and an untyped model.
 */
using System;

namespace PrivaVia.F2.SelfService.Common
{
    public class ExtensionDataModel
    {
        public SubmissionBaseData Submission { get; set; }
        public string ProcessTitle { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? Deadline { get; set; }
        public string SubmissionUrl { get; set; }
        public object Model { get; set; }
    }
}
