/*
 * Stores new chat entries through a generic handler built once per instance. The handler has a
 * logging provider for the entry relation, bound to the user who is current when the handler is
 * constructed.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.Chat
{
  /// <summary>
  /// Writes chat entries.
  /// </summary>
  public class ChatEntryHandler : NotificationReceiver
  {
    private readonly GenericHandler<F2ChatEntry> Handler;

    public ChatEntryHandler()
    {
      // The current user is read once here, so an instance that is reused logs its writes as the
      // user from construction time.
      var currentUserInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
      Handler = new GenericHandler<F2ChatEntry>(this, LoggingProviderFactory.Construct(GenericHandler<F2ChatEntry>.GetRelationName(typeof(F2ChatEntry)), currentUserInfo));
    }

    /// <summary>
    /// Creates the entry and returns its new id.
    /// </summary>
    public int Create(F2ChatEntry chatEntry)
    {
      Handler.Create(chatEntry);
      // The id is read back from the same entry object after Create.
      return chatEntry.Id;
    }
  }
}
