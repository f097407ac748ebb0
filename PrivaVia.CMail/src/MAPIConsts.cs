/*
 * Integer constants for MAPI open flags, error HRESULTs, property types and property tags, plus
 * conversation-index lengths.
 */
namespace PrivaVia.CMail
{
    public static class MAPIConsts
    {
        public const int MDB_NO_DIALOG = 0x00000001;
        public const int MDB_TEMPORARY = 0x00000020;
        public const int MDB_NO_MAIL = unchecked(0x00000080);

        public const int MAPI_BEST_ACCESS = 0x00000010;
        public const int MAPI_NO_CACHE = 0x00000200;

        /// <summary>
        /// The unchecked casts let hex values above int.MaxValue, which are HRESULTs with the high
        /// bit set, be stored as negative ints.
        /// </summary>
        public const int MAPI_E_CALL_FAILED = unchecked((int)0x80004005);
        public const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
        public const int MAPI_E_CORRUPT_DATA = unchecked((int)0x8004011B);
        public const int MAPI_E_NO_ACCESS = unchecked((int)0x80070005);
        public const int MAPI_E_UNKNOWN_FLAGS = unchecked((int)0x80040106);
        public const int MAPI_E_UNKNOWN_ENTRYID = unchecked((int)0x80040201);

        public const int DT_MAILUSER = 0;

        public const int CONNECT_IGNORE_NO_PF = 0x00008000;

        /// <summary>
        /// 0b1011 is 11, the same value as 0x000B.
        /// </summary>
        public const int PT_BOOLEAN = 0b1011;
        public const int PT_STRING8 = 0x01E;
        public const int PT_UNICODE = 0x001F;
        public const int PT_BINARY = 0x0102;

        /// <summary>
        /// Each property tag puts the property ID in the high 16 bits and the type in the low 16
        /// bits. For example, PR_ENTRYID is (0x0FFF &lt;&lt; 16) + 0x0102, which gives 0x0FFF0102.
        /// </summary>
        public const int PR_ENTRYID = (0x0FFF << 16) + PT_BINARY;
        public const int PR_ACCOUNT = (0x3A00 << 16) + PT_STRING8;
        public const int PR_INTERNET_MESSAGE_ID = (0x1035 << 16) + PT_STRING8;
        public const int PR_TRANSPORT_MESSAGE_HEADERS = (0x007D << 16) + PT_STRING8;
        public const int PR_IN_REPLY_TO_ID = (0x1042 << 16) + PT_STRING8;
        public const int PR_INTERNET_REFERENCES = (0x1039 << 16) + PT_STRING8;
        public const int PR_SENT_REPRESENTING_NAME_W = (0x0042 << 16) + PT_UNICODE;
        public const int PR_ORIGINAL_SENT_REPRESENTING_NAME_W = (0x005D << 16) + PT_UNICODE;
        public const int PR_SUBJECT = (0x0037 << 16) + PT_UNICODE;
        public const int PR_DISPLAY_NAME_A = (0x3001 << 16) + PT_STRING8;
        public const int PR_DISPLAY_NAME_W = (0x3001 << 16) + PT_UNICODE;
        /// <summary>
        /// By the same rule, PR_ATTACHMENT_HIDDEN is 0x7FFE0000 + 0xB, which gives 0x7FFE000B.
        /// </summary>
        public const int PR_ATTACHMENT_HIDDEN = (0x7FFE << 16) + PT_BOOLEAN;

        /// <summary>
        /// Conversation-index lengths in bytes: a 22-byte base, with each response adding 5 bytes.
        /// An index after two replies is therefore 22 + 2 × 5 = 32 bytes.
        /// </summary>
        public const int ConversationIndexBaseLength = 22;
        public const int ConversationIndexResponseLength = 5;
    }
}
