/*
 * String constants naming seven requisition operations. Because they are const strings, their
 * values are compiled into the code that uses them, so changing one requires that code to be
 * rebuilt.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public static class DistributedRequisitionOperation {
        public const string Send = "Send";
        public const string Accept = "Accept";
        public const string Execute = "Execute";
        public const string Answer = "Answer";
        public const string RemoveAnswer = "RemoveAnswer";
        public const string ReceiverAssess = "ReceiverAssess";
        public const string Update = "Update";
    }
}
