/*
 * Enums that the remote print messages use for postal class, channel choice and sending context;
 * Description attributes hold display names.
 */
using System.ComponentModel;

namespace OutputManager.Messages
{
    public enum PostalType
    {
        Registered = 4,
        Economique = 2,
        Prioritaire = 1
    }

    public enum ChannelSelectionType
    {
        /// <summary>
        /// Implicit values run 0, 1, 2, so inserting a member shifts the later numbers.
        /// </summary>
        DigitalMail,
        PostalMail,
        Automatic
    }

    public enum ContextType
    {
        [Description("Strålfors Connect")]
        StralforsConnect,
        /// <summary>
        /// Sent from F2.
        /// </summary>
        [Description("F2")]
        F2
    }
}
