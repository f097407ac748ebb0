using System;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl
{
    /// <summary>
    /// Asks the user to confirm a change that starts an administrator approval; the caller repeats
    /// the call with Confirmed set. Both texts come localized.
    /// </summary>
    [Serializable]
    public class AdministratorControlChangesException : UIApplicationException
    {
        public string Caption { get; set; }

        public AdministratorControlChangesException(string message, string caption)
            : base(message)
        {
            MessageForUsers = message;
            Caption = caption;
        }
    }
}
