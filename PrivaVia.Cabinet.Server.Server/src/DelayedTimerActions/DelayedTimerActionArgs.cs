using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public abstract class DelayedTimerActionArgs
    {
        public DelayedTimerActionArgs() { }

        /// <summary>
        /// UserDocId is the user the action is later executed as.
        /// </summary>
        public DelayedTimerActionArgs(int userDocId)
        {
            UserDocId = userDocId;
        }

        public int UserDocId { get; set; }

        /// <summary>
        /// Gets the userinformation from the 'UserDocId' set in the serialized args
        /// </summary>
        public EsdhUserInfo GetExecutingUserInfo() => Members.UserHelper.GetCompleteUserInfo(UserDocId, null);

    }
}
