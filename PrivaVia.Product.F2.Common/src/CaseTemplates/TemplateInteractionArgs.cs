using PrivaVia.Product.F2.Common.CaseTemplates.Util;
using PrivaVia.Product.F2.Common.DataTemplates;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.ProgressCodes;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    /// <summary>
    /// Pairs a template replay action with the template title.
    /// </summary>
    public class TemplateInteractionArgs
    {
        /// <summary>
        /// The template replay action
        /// </summary>
        public CaseTemplateReplayAction ReplayAction { get; set; }

        /// <summary>
        /// The title of the template
        /// </summary>
        public string Title { get; set; }
    }
}
