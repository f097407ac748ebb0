using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
  /// <summary>
  /// Reads and writes CPRSubscribers rows keyed by party DocId.
  /// </summary>
  public class CPRSubscribersHandler
  {
    private GenericHandler<CPRSubscriber> handler { get; set; }
    private EsdhUserInfo currentUser;
    private readonly ILog logger;

    public CPRSubscribersHandler()
    {
      handler = new GenericHandler<CPRSubscriber>();
      // The current user is resolved once, at construction, and is used only in log lines. This
      // requires the container and a user context to be available.
      currentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
      logger = LogManager.GetLogger(typeof(CPRSubscribersHandler));
    }

    /// <summary>
    /// Insert new CPR Subscriber
    /// If the CPR already exist, nothing is changed
    /// </summary>
    public void InsertCPRSubscriber(int docId, string cprNumber)
    {
      var cprSubscriber = new CPRSubscriber(docId, cprNumber);

      // The check is by DocId, not by CPR number. A repeat insert is logged as an error and not
      // thrown, and the stored CPR number is kept even if the new one differs.
      if (!PartyIsCPRSubscriber(docId))
      {
        handler.Create(cprSubscriber);
        logger.DebugFormat("User {0} added party with doc id {1} to CPRSubscribers", currentUser.Username, docId);
      }
      else logger.ErrorFormat("User {0} attempted to add a party (with doc id {1}) that already exists to CPRSubscribers", currentUser.Username, docId);
    }

    /// <summary>
    /// Delete existing CPR Subscriber by doc id
    /// </summary>
    public void DeleteCPRSubscriber(int docId)
    {
      // Deleting a DocId that is not present is not an error; it is only logged at debug level.
      if (PartyIsCPRSubscriber(docId))
        handler.DeleteById(docId);
      else
        logger.DebugFormat("Attempted to delete CPRSubscriber with doc id: {0} which didn't exist in the CPRSubscribers table", docId);
    }

    /// <summary>
    /// Extracts all CPRSubscribers from the DB
    /// </summary>
    public List<CPRSubscriber> ExtractCPRSubscribers()
    {
      return handler.ReadAll();
    }

    /// <summary>
    /// Check if CPR is in CPRSubscribers
    /// </summary>
    public bool PartyIsCPRSubscriber(int docId)
    {
      // Any row found under the DocId counts as subscribed, whatever its CPR number.
      return handler.GetNullable<int>(docId) != null;
    }
  }
}
