using System.Collections.Generic;
using System.Linq;
using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using log4net;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Product.F2.Common;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// GDPRPersonalDataDisclosure
    /// </summary>
    [Relation("GDPRPersonalDataDisclosure")]
    public class GDPRPersonalDataDisclosure
    {

        /// <summary>
        /// Id
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        /// <summary>
        /// The gdpr search id, which the public disclosure relates to
        /// </summary>
        public int GDPRSearchId { get; set; }

        /// <summary>
        /// The public disclosure identifier based on its case node id
        /// </summary>
        public long PublicDisclosureCaseNodeId { get; set; }

    }

    /// <summary>
    /// Handler
    /// </summary>
    public class GDPRPersonalDataDisclosureHandler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly log4net.ILog Logger;

        /// <summary>
        /// Generic Handler
        /// </summary>
        private GenericHandler<GDPRPersonalDataDisclosure> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public GDPRPersonalDataDisclosureHandler()
        {
            Logger = LogManager.GetLogger(GetType());
            Handler = new GenericHandler<GDPRPersonalDataDisclosure>();
        }

        /// <summary>
        /// Creates a link between a "personal data disclosure" case and the gdpr search that was used to create it
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <param name="pdCaseNodeId"></param>
        public void CreatePersonalDataDisclosureLink(int gdprSearchId, long pdCaseNodeId)
        {
            // No duplicate check is made: linking the same case to the same search twice stores
            // two rows. NumberOfPublicDisclosures on GDPRSearch would then count it twice.
            Handler.Create(new GDPRPersonalDataDisclosure()
            {
                GDPRSearchId = gdprSearchId,
                PublicDisclosureCaseNodeId = pdCaseNodeId
            });
        }

        /// <summary>
        /// Get all public disclosures that has been created from a given search
        /// </summary>
        /// <param name="gdprSearchId"></param>
        /// <returns></returns>
        public List<GDPRPersonalDataDisclosure> GetPersonalDataDisclosures(int gdprSearchId)
        {
            // GDPRSearch.NumberOfPublicDisclosures counts the same rows this method returns.
            return Handler.Read("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Handle gdpr search deleted
        /// </summary>
        /// <param name="gdprSearchId"></param>
        public void HandleGDPRSearchDeleted(int gdprSearchId)
        {
            // Removes only the links. The disclosure cases themselves stay untouched.
            Handler.Delete("GDPRSearchId = @param1", gdprSearchId);
        }

        /// <summary>
        /// Handle public disclosure deleted
        /// </summary>
        /// <param name="pdCaseNodeId"></param>
        public void HandlePublicDisclosureDeleted(long pdCaseNodeId)
        {
            // Removes links from every search that points to this case. PublicDisclosureCaseNodeId
            // is a long, so the parameter must not be narrowed to int.
            Handler.Delete("PublicDisclosureCaseNodeId = @param1", pdCaseNodeId);
        }


    }
}
