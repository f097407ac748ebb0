/*
 * Warning types describe data that could not be carried from an old taskguide into a new one, and
 * a list collects them. Item warnings hold the old item, and form and group warnings hold only
 * their own key. Each ToString builds the readable message. The constructors of the form, group
 * and missing-key warnings do not set ItemKey. The list's duplicate check therefore applies only
 * to warnings whose ItemKey is non-null.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideSwitcherNoMatchingItemKeyWarning : TaskGuideSwitcherWarning
    {
        public TaskGuideItem OldItem { get; set; }

        /// <summary>
        /// ItemKey is copied from the old item so AddWarning can drop later warnings for the same
        /// key.
        /// </summary>
        public TaskGuideSwitcherNoMatchingItemKeyWarning(TaskGuideItem oldItem)
        {
            this.ItemKey = oldItem.ItemKey;
            this.OldItem = oldItem;
        }

        public override string ToString()
        {
            // GetType().Name gives the runtime class of the old item, so the message names the
            // concrete subclass rather than TaskGuideItem.
            return $"Could not transfer data for ItemKey '{ItemKey}': Old item was of type '{OldItem.GetType().Name}' - New taskguide has no matching ItemKey";
        }
    }

    public class TaskGuideSwitcherMissingItemKeyWarning : TaskGuideSwitcherWarning
    {
        public TaskGuideItem OldItem { get; set; }

        /// <summary>
        /// ItemKey is not set here because the item has none; while it stays null, AddWarning keeps
        /// every such warning.
        /// </summary>
        public TaskGuideSwitcherMissingItemKeyWarning(TaskGuideItem oldItem)
        {
            this.OldItem = oldItem;
        }

        public override string ToString()
        {
            return $"Could not transfer data for '{OldItem.GetType().Name}' with Title '{OldItem.Title}': Item has no ItemKey";
        }
    }

    public class TaskGuideSwitcherNoMatchingFormKeyWarning : TaskGuideSwitcherWarning
    {
        public string FormKey { get; set; }

        public TaskGuideSwitcherNoMatchingFormKeyWarning(string formKey)
        {
            this.FormKey = formKey;
        }

        public override string ToString()
        {
            return $"Could not transfer form versions for FormKey '{FormKey}': New taskguide has no matching FormKey";
        }
    }

    public class TaskGuideSwitcherNoMatchingGroupKeyWarning : TaskGuideSwitcherWarning
    {
        public string GroupKey { get; set; }

        public TaskGuideSwitcherNoMatchingGroupKeyWarning(string groupKey)
        {
            this.GroupKey = groupKey;
        }

        public override string ToString()
        {
            return $"Could not transfer group state for GroupKey '{GroupKey}': New taskguide has no matching GroupKey";
        }
    }


    public class TaskGuideSwitcherWarningList
    {
        private List<TaskGuideSwitcherWarning> Warnings { get; set; }

        public TaskGuideSwitcherWarningList()
        {
            this.Warnings = new List<TaskGuideSwitcherWarning>();
        }

        /// <summary>
        /// Example: adding two warnings with ItemKey "A" keeps only the first, and adding two with
        /// a null ItemKey keeps both. Each add scans the whole list.
        /// </summary>
        public void AddWarning(TaskGuideSwitcherWarning warning)
        {
            // Only add if a warning for the ItemKey was not already added
            // => Should avoid duplicate warnings for items only having an ItemKey but not Id
            if (warning.ItemKey == null || !this.Warnings.Any(w => w.ItemKey == warning.ItemKey))
                this.Warnings.Add(warning);
        }

        public IEnumerable<TaskGuideSwitcherWarning> GetWarnings()
        {
            return this.Warnings.AsEnumerable();
        }

        public int Count()
        {
            return this.Warnings.Count;
        }
    }
}
