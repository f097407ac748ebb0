using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Dynamic list data for self-service tasks, carrying a link and an optional expiry.
    /// </summary>
    public class SelfServiceDynamicListDataDTO : BaseDynamicListDataDTO
    {
        public string Url { get; set; }
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// This is a special field used to return some kind of error message.
        /// Currently the forms portal takes advantage of this property to return a warning message from the archive server file relation script.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
