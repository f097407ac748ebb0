/*
 * Gives user-facing text for each visibility setting and lists the settings in a fixed order.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public static class VisibleForTypesHelper
    {
        /// <summary>
        /// Extension method; any value other than the three named cases, such as an undefined cast
        /// integer, returns null.
        /// </summary>
        public static string VisibleForExplanation(this VisibleForTypes visibleForTypes)
        {
            switch (visibleForTypes)
            {
                case VisibleForTypes.Receiver: return "Limited to the receiver and users with write access to the dossier";
                case VisibleForTypes.ReceiversUnit: return "Limited to the receivers unit and users with write access to the dossier";
                case VisibleForTypes.AllWithAccess: return "All users with read access to the dossier";
                default: return null;
            }
        }

        /// <summary>
        /// Lazily yields the three types in the order Receiver, ReceiversUnit, AllWithAccess; each
        /// enumeration restarts the sequence.
        /// </summary>
        public static IEnumerable<VisibleForTypes> GetAllTypes()
        {
            yield return VisibleForTypes.Receiver;
            yield return VisibleForTypes.ReceiversUnit;
            yield return VisibleForTypes.AllWithAccess;
        }

    }
}
