/*
 * Rebus handler that sends chat push notifications once a full chat is created. It impersonates
 * the command's user, then loops over the chat's participants and skips that user. For each other
 * participant it builds a chat push message from the chat and its description, and sends it only
 * if that user exists. All work runs synchronously, and a completed task is returned.
 */
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.PushNotifications;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Chat;
using PushService.Common;
using Rebus.Handlers;
using System;
using System.Reflection;
using System.Threading.Tasks;
using rebus = Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.Chat.InternalMessages;
public class FullChatCreatedHandler : IHandleMessages<HandleFullChatCreatedCommand>
{
    public rebus.IBus Bus { get; set; }
    public Task Handle(HandleFullChatCreatedCommand message)
    {
        using var impersonator = new CurrentUserImpersonator(message.CurrentUser);
        var currentUserId = UserHandler.GetUserId(impersonator.ImpersonatingUserInformation.CurrentUserInfo);
        foreach (var chatParticipant in message.Chat.ChatParticipants)
        {
            if (chatParticipant.UserDocId != currentUserId)
            {
                // The label is this class's full name plus the method name, ending in ".Handle".
                string GenericMessage = GetType().FullName + "." + MethodBase.GetCurrentMethod().Name;
                var pushMessage = PushNotificationsHandler
                        .CreateChatPushMessage(
                        message.Chat.Chat,
                        chatParticipant.UserDocId, 
                        message.Chat.Chat.Description,
                        GenericMessage);
                // Participants whose user does not exist get no message, and DocId is set only on
                // messages that are sent.
                bool UserExists = UserHandler.UserExists(chatParticipant.UserDocId);
                if (UserExists)
                {
                    pushMessage.DocId = chatParticipant.UserDocId;
                    var pushNotificationsHandler = new PushNotificationsHandler();
                    pushNotificationsHandler.SendMessage(pushMessage);
                }
            }
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Command payload: the full chat and the user the handler impersonates.
/// </summary>
[Serializable]
public class HandleFullChatCreatedCommand
{
    public ChatDTO Chat { get; set; }
    public EsdhUserInfo CurrentUser { get; set; }
}
