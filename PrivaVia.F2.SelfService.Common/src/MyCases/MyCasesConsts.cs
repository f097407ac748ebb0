using System;
using System.Linq.Expressions;


namespace PrivaVia.F2.SelfService.Common.MyCases
{
    /// <summary>
    /// Values used when binding a custom query: PathTemplate, its parameters, and a secret.
    /// </summary>
    public class BindCustomQueryArgs
    {
        public string PathTemplate { get; set; }
        public Object Parameters { get; set; }
        public string Secret { get; set; }
    }

    /// <summary>
    /// Class which contains constants used primarily for views related to MyCases-resources.
    /// </summary>
    public static class MyCasesConsts
    {
        /// <summary>
        /// Constant name used for the recently submitted MyCasesConst Id output from the query
        /// </summary>
        public const string OutputIdName = "Id";

        /// <summary>
        /// Constant name used for the recently submitted CaseNumber output from the query
        /// </summary>
        public const string CaseNumberOutputName = "CaseNumber";

        private const string RecentlySubmittedToCaseSessionConst = "ReplyKeyForRecentlySubmittedToCase_{0}";
        /// <summary>
        /// Constant name used for the recently submitted to case session state variable
        /// {0} is metaElementName
        /// </summary>
        public static string CreateRecentlySubmittedToCaseSessionConst(string metaElementName)
        {
            return string.Format(RecentlySubmittedToCaseSessionConst, metaElementName);
        }
    }
}
