/*
 * Reads the group declarations of one task guide by filtering on TaskGuide_Id through a
 * GenericHandler built in the constructor. It only reads; nothing here creates, updates or deletes
 * a declaration.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using System.Collections.Generic;
    using PrivaVia.Database.Generic;
    using log4net;

    public class GroupDeclarationHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(GroupDeclarationHandler));

        protected GenericHandler<GroupDeclaration> Handler { get; set; }

        public GroupDeclarationHandler()
        {
            this.Handler = new GenericHandler<GroupDeclaration>();
        }

        public List<GroupDeclaration> GetGroupsForTaskGuide(long guideId)
        {
            // Ordered by Id so groups keep their declaration order.
            var result =
                this.Handler.Read("TaskGuide_Id = @guideId", new { guideId }, 0, orderBy: "Id");

            return result;
        }
    }
}
