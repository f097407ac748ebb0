/*
 * Signals that a case title is already in use, with a localized message and support for
 * serialization.
 */
using System;

namespace PrivaVia.Product.F2.Common.Cases
{
    [Serializable]
    public class DuplicateCaseTitleException : PrivaVia.ErrorHandling.UIApplicationException
    {
        /// <summary>
        /// A shared delegate that routes the default message through the default file localizer.
        /// </summary>
        protected static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

        public DuplicateCaseTitleException()
            : base(_("A case with this title already exists."))
        {
        }

        /// <summary>
        /// Used during deserialization to rebuild the exception from stored data.
        /// </summary>
        public DuplicateCaseTitleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
