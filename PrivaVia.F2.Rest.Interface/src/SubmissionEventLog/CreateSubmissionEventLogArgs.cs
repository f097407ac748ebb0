namespace PrivaVia.F2.Rest.Interface.SubmissionEventLog
{
    /// <summary>
    /// Form fields of an entry in the log of a submission.
    /// </summary>
    public class CreateSubmissionEventLogArgs
    {
        public string SubmissionId { get; set; }
        public string EventType { get; set; }
        public string Message { get; set; }
    }
}
