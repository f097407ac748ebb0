/*
 * Maps short links, each a key that points to a target link together with the staff member who
 * created it, to the ShortLink table. The handler creates, looks up, lists and deletes these
 * links. The creator's name comes from a derived SQL lookup on Employees, so it is filled in only
 * on records read back from the database. That is why Upsert returns a fresh read instead of its
 * argument.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.Links;

namespace PrivaVia.Cabinet.Server.Server.Links
{
    [Relation("ShortLink")]
    public class ShortLink
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public string ShortKey { get; protected set; }
        public string TargetLink { get; protected set; }
        public int CreatedByStaffId { get; protected set; }
        [Mapping(Field.Derived, Sql = "Select Name from Employees where staffId=CreatedByStaffId")]
        public string CreatedByName { get; set; }

        public ShortLink() { }

        /// <summary>
        /// Id stays 0 here, which Upsert treats as a new record.
        /// </summary>
        public ShortLink(string shortKey, string targetLink, int createdByStaffId)
        {
            ShortKey = shortKey;
            TargetLink = targetLink;
            CreatedByStaffId = createdByStaffId;
        }

        public ShortLinkDTO ToDTO() => new ShortLinkDTO
        {
            Id = Id,
            Key = ShortKey,
            TargetLink = TargetLink,
            OwnerUsername = CreatedByName
        };
    }

    public class ShortLinkHandler
    {
        private readonly GenericHandler<ShortLink> Handler;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShortLinkHandler));

        public ShortLinkHandler()
        {
            Handler = new GenericHandler<ShortLink>();
        }
        
        public ShortLink Upsert(ShortLink link)
        {
            // If Id is not 0 then we got a link with an Id which we should update
            if (link.Id != 0)
            {
                var linkFromDb = Handler.Get(link.Id, true);

                // Without a stored row for this Id, the code falls through and creates a new row
                // instead.
                if (linkFromDb != null)
                {
                    // A short link may not be updateable at the moment (only created and deleted) so we just update whatever
                    Handler.Update(link);
                    // The record is read back so the derived creator name reflects the stored row.
                    return Handler.Get(link.Id, false);
                }
            }

            // Reached when Id is 0 or no row has that Id. The key returned by Create is cast to
            // long and read back to get the derived fields.
            return Handler.Get((long)Handler.Create(link), false);
        }

        public ShortLink FromShortKey(string key)
        {
            // If several rows share a key, the first one returned is used. Returns null when none
            // match.
            var list = Handler.Read("ShortKey = @param1", key);
            return list.FirstOrDefault();
        }

        public ShortLink FromShortLinkId(long id) => Handler.Get(id, false);

        public List<ShortLink> GetAllShortLinks()
        {
            return Handler.ReadAll();
        }

        public List<ShortLink> GetShortLinksForUser(int staffid)
        {
            // Only links whose creator staff id matches are returned.
            return Handler.Read("CreatedByStaffId = @param1", staffid);
        }

        public void Delete(long id) => Handler.DeleteById(id);
    }
}
