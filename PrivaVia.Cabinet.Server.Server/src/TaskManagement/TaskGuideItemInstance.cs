/*
 * Holds the per-case state of one guide item, stored as a row keyed by TaskGuideInstance_Id and
 * ItemKey: the ignored flag, forced visibility, completion and a reference to a SimpleNote. Notes
 * and NotesVersion are not stored in this row; derived SQL reads them from the referenced
 * SimpleNote. Callers change the state through the small mutators and then write it back, for
 * example through TaskGuideItemInstanceHandler.CreateOrUpdate.
 */
using System;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideItemInstance")]
    public class TaskGuideItemInstance
    {
        [Mapping(field: Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideInstance_Id { get; protected set; }

        public string ItemKey { get; protected set; }

        public bool Ignored { get; protected set; }

        public string NoteId { get; protected set; }
        public string NotePassKey { get; protected set; }

        public ForceVisibility ForceVisibility { get; protected set; }
        
        public bool IsComplete { get; protected set; }

        [Mapping(field: Field.Derived, Sql = "select Text from SimpleNote n where n.Id = NoteId")]
        public string Notes { get; protected set; }

        [Mapping(field: Field.Derived, Sql = "select Version from SimpleNote n where n.Id = NoteId")]
        public int? NotesVersion { get; protected set; }

        /// <summary>
        /// Builds the state an item has before anything has been recorded for it. Id -1 marks a row
        /// that is not yet stored, and CreateOrUpdate replaces it with the existing row's id when
        /// one exists.
        /// </summary>
        public static TaskGuideItemInstance GetDefault(long taskGuideInstance_Id, string itemKey)
        {
            var result = new TaskGuideItemInstance
            {
                Id = -1,
                TaskGuideInstance_Id = taskGuideInstance_Id,
                ItemKey = itemKey,
                Ignored = false,
                NoteId = null,
                NotePassKey = null,
                ForceVisibility = ForceVisibility.Default,
                IsComplete = false
            };

            return result;
        }

        public void SetId(long id)
        {
            Id = id;
        }

        public void Ignore()
        {
            Ignored = true;
        }

        public void UnIgnore()
        {
            Ignored = false;
        }

        public void ToggleForceVisibilityHide()
        {
            // Hide goes back to Default, while Default or Show becomes Hide.
            // ToggleForceVisibilityShow below does the same with Show.
            ForceVisibility = ForceVisibility == ForceVisibility.Hide ? ForceVisibility.Default : ForceVisibility.Hide;
        }

        public void ToggleForceVisibilityShow()
        {
            ForceVisibility = ForceVisibility == ForceVisibility.Show ? ForceVisibility.Default : ForceVisibility.Show;
        }
        
        public void CompleteTask()
        {
            IsComplete = true;
        }
        
        public void UnCompleteTask()
        {
            IsComplete = false;
        }

        /// <summary>
        /// Throws if a different NoteId has already been registered.
        /// </summary>
        public void RegisterNoteReference(string noteId, string notePassKey)
        {
            // The first registration stores both the id and the pass key. Registering the same id
            // again keeps the original pass key, and only a different id throws.
            if (NoteId != null)
            {
                if (NoteId != noteId)
                    throw new UpdatedByAnotherUserException("Note reference has already been registered by another user.");
            }
            else
            {
                NoteId = noteId;
                NotePassKey = notePassKey;
            }
        }
    }
}
