using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SystemMessage;

namespace PrivaVia.Cabinet.Server.Server.SystemMessage
{
    /// <summary>
    /// Domain event for the system message raised event
    /// </summary>
    public class SystemMessageRaisedDomainEvent : F2ObjectDomainEventBase<PrivaVia.Product.F2.Common.SystemMessage.SystemMessage>
    {
        #region Properties
        /// <summary>
        /// Gets or sets origin of event
        /// </summary>
        public string Origin { get; set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Creates an instance of <see cref="SystemMessageRaisedDomainEvent"/>
        /// </summary>
        /// <param name="uinf"></param>
        /// <param name="data"></param>
        public SystemMessageRaisedDomainEvent(EsdhUserInfo uinf, PrivaVia.Product.F2.Common.SystemMessage.SystemMessage data, string origin) : base(uinf, data)
        {
            // Origin names the class and method that raised the event, for listeners that need to
            // know the source.
            Origin = origin;
        }
        #endregion Constructors
    }
}
