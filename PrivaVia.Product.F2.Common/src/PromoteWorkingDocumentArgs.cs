namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Argument class for promoting working documents since architecture prevents passing multiple parameters
    /// to DBWebServiceHandler
    /// </summary>
    public class PromoteWorkingDocumentArgs
    {
        public int WorkingDocumentId { get; set; }
        public bool AllowInactiveVersionPromotion { get; set; }
        /// <summary>
        /// Parameterless constructor kept so the type can be created by serializers; it leaves
        /// WorkingDocumentId at 0.
        /// </summary>
        public PromoteWorkingDocumentArgs()
        {
            
        }
        public PromoteWorkingDocumentArgs(int workingDocumentId)
            : this()
        {
            this.WorkingDocumentId = workingDocumentId;
        }
        /// <summary>
        /// Chains through the single-id constructor, so the id is set before the promotion flag.
        /// </summary>
        public PromoteWorkingDocumentArgs(int workingDocumentId, bool allowInactiveVersionPromotion)
            : this(workingDocumentId)
        {
            this.AllowInactiveVersionPromotion = allowInactiveVersionPromotion;
        }
    }
}
