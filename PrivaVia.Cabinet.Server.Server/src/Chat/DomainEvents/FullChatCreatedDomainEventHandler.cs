using PrivaVia.Cabinet.Server.Server.Chat.InternalMessages;
using PrivaVia.Castle;
using PrivaVia.Utility;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
/// <summary>
/// Hands a newly created chat on to the server's own queue, where FullChatCreatedHandler pushes it
/// to the other participants' devices.
/// </summary>
public class FullChatCreatedDomainEventHandler : IDomainEventHandler<FullChatCreatedDomainEvent>
{
    public void Handle(FullChatCreatedDomainEvent e)
    {
        ObjectContainer.Instance.Resolve<IBus>().Advanced.SyncBus.Send(new HandleFullChatCreatedCommand { Chat = e.Data, CurrentUser = e.UserInfo });
    }
}
