/*
 * Saves and lists GroupReference rows through a GenericHandler built in the constructor. Save
 * inserts a reference, and GetGroupReferencesForTaskGuide returns every reference stored under one
 * guide id.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using System.Collections.Generic;
    using PrivaVia.Database.Generic;
    using PrivaVia.Product.F2.Common;
    using log4net;

    public class GroupReferenceHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(GroupReferenceHandler));

        protected EsdhUserInfo CurrentUser { get; set; }

        protected GenericHandler<GroupReference> Handler { get; set; }

        public GroupReferenceHandler(EsdhUserInfo currentUser)
        {
            this.CurrentUser = currentUser;
            this.Handler = new GenericHandler<GroupReference>();
        }

        public void Save(GroupReference gref)
        {
            // Always inserts; calling it twice stores a duplicate reference.
            this.Handler.Create(gref);
        }

        /// <summary>
        /// The filter matches the TaskGuide_Id that RegisterForeignKeys copies from Guide.Id. A
        /// reference saved before that call keeps its default id, so a query with a saved guide's
        /// id does not return it.
        /// </summary>
        public List<GroupReference> GetGroupReferencesForTaskGuide(long guideId)
        {
            // Ordered by Id so references come back in insertion order.
            var result =
                this.Handler.Read("TaskGuide_Id = @guideId", new { guideId }, 0, orderBy: "Id");

            return result;
        }
    }
}
