/*
 * Base for warnings the user must react to; supplies a protected localizer shared with subclasses
 * and an MD5 string kept in Data under the key UserInteractionMD5.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class UserInteractionException : UIApplicationException
    {
        protected static LocalizeFormatDelegate @_;
        private const string UserInteractionMD5Key = "UserInteractionMD5";
        public string MD5
        {
            get => Data[UserInteractionMD5Key] as string;
            set => Data[UserInteractionMD5Key] = value;
        }

        static UserInteractionException() => @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public UserInteractionException() : base(@_("The user must react to a warning")) { }
        public UserInteractionException(string message) : base(message) { }
        public UserInteractionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
