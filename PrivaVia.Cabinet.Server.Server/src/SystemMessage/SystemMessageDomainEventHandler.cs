/*
 * Pushes a raised system message to clients over SignalR straight away, but only once its ShowFrom
 * time is at or before the current local time.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SystemMessage
{
    public class SystemMessageDomainEventHandler : IDomainEventHandler<SystemMessageRaisedDomainEvent>
    {
        public void Handle(SystemMessageRaisedDomainEvent e)
        {
            if (e.Data.ShowFrom <= System.DateTime.Now)
                SystemMessageHelper.RaiseSystemMessageWithSignalR(e.Data, new SystemMessageHandler(e.UserInfo), e.UserInfo.GetSessionIdHash((string)F2GeneralServerAppSettings.CryptographicPepper));
        }
    }
}
