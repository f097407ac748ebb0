/*
 * Shapes notes and the bodies that create notes, add entries and change participants. NoteBase
 * holds entries and links and is registered together with its CaseNote and MatterNote subclasses,
 * all under the Note root, so the serializer can write either subclass where NoteBase is declared.
 * Only MatterNote adds participants with a seen flag. NoteList is a summary listing in which each
 * NoteItem carries just the id and the latest entry.
 */
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Notes
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class AddNoteEntryArgs
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Without an XmlRoot, this type and RemoveNoteParticipantsArgs fall back to the serializer's
    /// default root name and namespace, unlike the other argument types in this file.
    /// </summary>
    public class AddNoteParticipantsArgs
    {
        public List<PartyReference> Participants { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewNoteArgs
    {
        public string Text { get; set; }
        public List<PartyReference> Participants { get; set; }
    }

    /// <summary>
    /// XmlInclude lets the serializer accept MatterNote and CaseNote where NoteBase is the declared
    /// type, and it marks the concrete type with xsi:type.
    /// </summary>
    [XmlInclude(typeof(MatterNote))]
    [XmlInclude(typeof(CaseNote))]
    [XmlRoot(NOTE_ROOT_NAME, Namespace = "http://privavia.com/casefile/schema/")]
    public abstract class NoteBase : IContextContainer
    {
        /// <summary>
        /// Protected so that the subclasses can reuse the same Note root name in their own XmlRoot
        /// attributes.
        /// </summary>
        protected const string NOTE_ROOT_NAME = "Note";

        public NoteBase()
        {
            Links = new AtomLinkList();
        }

        public long Id { get; set; }

        [XmlArrayItem("Entry")]
        public List<NoteEntry> Entries { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    [XmlRoot(NoteBase.NOTE_ROOT_NAME, Namespace = "http://privavia.com/casefile/schema/")]
    public class CaseNote : NoteBase { }

    [XmlRoot(NoteBase.NOTE_ROOT_NAME, Namespace = "http://privavia.com/casefile/schema/")]
    public class MatterNote : NoteBase
    {
        [XmlArrayItem("Participant")]
        public List<NoteParticipantInfo> Participants { get; set; }
    }

    public class NoteEntry : IContextContainer
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public PartyItem CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NoteItem : IContextContainer
    {
        public NoteItem()
        {
            Links = new AtomLinkList();
        }
        public long Id { get; set; }
        public NoteEntry LastEntry { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    [XmlRoot("Notes", Namespace = "http://privavia.com/casefile/schema/")]
    public class NoteList : IContextContainer
    {
        public NoteList()
        {
            this.Notes = new List<NoteItem>();
            Links = new AtomLinkList();
        }
        /// <summary>
        /// XmlElement flattens the list into repeated Note elements directly under Notes, with no
        /// inner wrapper.
        /// </summary>
        [XmlElement("Note")]
        public List<NoteItem> Notes { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }
    }

    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NoteParticipantInfo : IContextContainer
    {
        public PartyItem Party { get; set; }
        public bool HasSeen { get; set; }
    }

    public class RemoveNoteParticipantsArgs
    {
        public List<PartyReference> Participants { get; set; }
    }
}
