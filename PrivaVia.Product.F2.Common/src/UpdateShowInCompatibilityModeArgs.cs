/*
 * Carries a document id and the new value of its show-in-compatibility-mode flag for an update.
 */
namespace PrivaVia.Product.F2.Common
{
    public class UpdateShowInCompatibilityModeArgs
    {
        public long DocumentId { get; set; }
        public bool ShowInCompatibilityMode { get; set; }

        /// <summary>
        /// Leaves DocumentId at 0 and the flag false until they are set.
        /// </summary>
        public UpdateShowInCompatibilityModeArgs()
        {

        }

        public UpdateShowInCompatibilityModeArgs(long documentId, bool showInCompatibilityMode)
        {
            DocumentId = documentId;
            ShowInCompatibilityMode = showInCompatibilityMode;
        }
    }

}
