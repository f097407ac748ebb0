/*
 * Adds sender identity and replyability to the base connection settings, all read from
 * NgDPAppSettings for the same SystemId.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.NgDP.Sending;

namespace PrivaVia.F2.NgDP.Sending;

public class SendDigitalMailConfiguration: SendConfiguration, ISendDigitalMailConfiguration, ISendConfiguration
{
    /// <summary>
    /// Resolved like the base values: own entry, else Guid.Empty fallback, else
    /// ValidationException.
    /// </summary>
    public string SenderId => NgDPAppSettings.GetSenderId(SystemId)
        ?? throw new ValidationException($"{NgDPAppSettings.SystemSenderIds.AppSettingKey} has not been configured for SystemId={SystemId}");

    public string SenderLabel => NgDPAppSettings.GetSenderLabel(SystemId)
        ?? throw new ValidationException($"{NgDPAppSettings.SystemSenderLabels.AppSettingKey} has not been configured for SystemId={SystemId}");

    /// <summary>
    /// Guid.Empty in RecipientsCanReply makes this true for every system.
    /// </summary>
    public bool RecipientCanReply => NgDPAppSettings.CanRecipientReply(SystemId);

    public SendDigitalMailConfiguration(Guid senderSystemId) : base(senderSystemId)
    {
    }
}
