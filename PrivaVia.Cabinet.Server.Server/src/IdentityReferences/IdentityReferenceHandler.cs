using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Linq;
using static PrivaVia.Utility.FileLocalizer;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Methods for manipulating IdentityReference table
    /// </summary>
    public class IdentityReferenceHandler
    {
        private readonly ILog Logger;

        private static LocalizeFormatDelegate _ = Default.Localize;

        private GenericHandler<IdentityReference> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public IdentityReferenceHandler()
        {
            Logger = LogManager.GetLogger(typeof(IdentityReferenceHandler));
            Handler = new GenericHandler<IdentityReference>();
        }

        /// <summary>
        /// Read reference from DB from Id
        /// </summary>
        /// <param name="id">The identityreferenceId</param>
        public string GetReference(int id)
        {
            // Get is expected to return the row for the id; the shown code does not check the
            // result before reading Reference, so a missing id surfaces as an error here rather
            // than as a null string.
            return Handler.Get<int>(id).Reference;
        }

        /// <summary>
        /// Gets all reference from DB
        /// </summary>
        public List<IdentityReference> GetAll()
        {
            return Handler.ReadAll();
        }

        /// <summary>
        /// Read reference from DB from Reference
        /// </summary>
        /// <param name="reference">The identity reference reference property</param>
        public IdentityReference GetReference(string reference)
        {
            // Only the first match is returned when several rows share the reference text; when
            // none match the result is null.
            return Handler.Read("Reference = @param1", reference).FirstOrDefault();
        }

        /// <summary>
        /// Check if reference exist in DB
        /// </summary>
        /// <param name="reference">The identity reference reference property</param>
        public int? ReferenceExist(string reference)
        {
            // Runs the same query as GetReference(string) but returns only the id, so callers get
            // null when the reference text is not stored.
            return Handler.Read("Reference = @param1", reference).FirstOrDefault()?.Id;
        }
    }
}
