/*
 * Request body holding an ordered list of list-changing actions. Each subclass of the abstract
 * Action is written under its own element name inside Actions: Append, Update, Replace, Delete or
 * DeleteList. That name is how the serializer tells the actions apart when reading them back.
 * Append and DeleteList name their target list, Update and Replace carry only a row, and Delete
 * identifies a row by Guid.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class UpdateListArgs
    {
        public UpdateListArgs() 
        {
            Actions = new List<Action>();
        }
        
        /// <summary>
        /// Any new Action subclass needs its own XmlArrayItem entry here, or the serializer can
        /// neither write nor read it inside Actions.
        /// </summary>
        [XmlArrayItem(typeof(AppendAction), ElementName = "Append")]
        [XmlArrayItem(typeof(UpdateAction), ElementName = "Update")]
        [XmlArrayItem(typeof(ReplaceAction), ElementName = "Replace")]
        [XmlArrayItem(typeof(DeleteAction), ElementName = "Delete")]
        [XmlArrayItem(typeof(DeleteListAction), ElementName = "DeleteList")]
        public List<Action> Actions { get; set; }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public abstract class Action 
        {
            /// <summary>
            /// Protected, so only subclasses can create an Action.
            /// </summary>
            protected Action() { }
        }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public class AppendAction : Action
        {
            /// <summary>
            /// Each action's parameterless constructor serves deserialization; the constructors
            /// that take arguments add the null checks.
            /// </summary>
            public AppendAction() { }

            /// <summary>
            /// Rejects a null or empty list name, or a null row, with ArgumentNullException.
            /// </summary>
            public AppendAction(string listName, RowArgs row)
            {
                if (string.IsNullOrEmpty(listName)) throw new ArgumentNullException(nameof(listName));
                if (row == null) throw new ArgumentNullException(nameof(row));

                ListName = listName;
                Row = row;
            }

            public string ListName { get; set; }

            public RowArgs Row { get; set; }
        }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public class UpdateAction : Action
        {
            public UpdateAction() { }

            public UpdateAction(RowArgs row)
            {
                if (row == null) throw new ArgumentNullException(nameof(row));
                Row = row;
            }

            public RowArgs Row { get; set; }
        }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public class ReplaceAction : Action
        {
            public ReplaceAction() { }

            public ReplaceAction(RowArgs row)
            {
                if (row == null) throw new ArgumentNullException(nameof(row));
                Row = row;
            }

            public RowArgs Row { get; set; }
        }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public class DeleteAction : Action
        {
            public DeleteAction() { }

            /// <summary>
            /// Performs no check, so Guid.Empty is accepted as an id.
            /// </summary>
            public DeleteAction(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; set; }
        }

        [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
        public class DeleteListAction : Action
        {
            public DeleteListAction() { }

            /// <summary>
            /// A null or empty list name throws ArgumentNullException.
            /// </summary>
            public DeleteListAction(string listName)
            {
                if (string.IsNullOrEmpty(listName)) throw new ArgumentNullException(nameof(listName));
                ListName = listName;
            }

            public string ListName { get; set; }
        }
    }
    
}
