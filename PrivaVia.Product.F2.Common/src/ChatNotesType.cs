/*
 * Chat and note filter types, localized through EnumLocalizer with descriptions keyed as
 * Name#ChatNotesType; the values 1, 2, 4 and 8 each hold one bit, and None is 0.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Chat and note types.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizer))]
    public enum ChatNotesType
    {
        [Description("None#ChatNotesType")]
        None = 0,
        [Description("Chats#ChatNotesType")]
        Chats = 1,
        [Description("UnreadChats#ChatNotesType")]
        UnreadChats = 2,
        [Description("Notes#ChatNotesType")]
        Notes = 4,
        [Description("UnreadNotes#ChatNotesType")]
        UnreadNotes = 8,
    }
}
