/*
 * A header row for one record in a matter task list, carrying the dossiers shown beneath it.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class MatterTaskRecordHeaderViewItem : IMatterTaskViewItem
    {
        public string Title { get; set; }
        public Guid? ExtensionRowId { get; set; }
        public int ListIndex { get; set; }
        public List<MatterTaskDossierBaseViewItem> Dossiers { get; set; }

        /// <summary>
        /// Rows match when title, extension row, list index and dossier count agree. Dossiers must
        /// be non-null on both sides. A dossier change that keeps the same count is not detected
        /// here.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            return obj is MatterTaskRecordHeaderViewItem rowItem &&
                   Title == rowItem.Title &&
                   ExtensionRowId == rowItem.ExtensionRowId &&
                   ListIndex == rowItem.ListIndex &&
                   this.Dossiers.Count == rowItem.Dossiers.Count;
        }

        public int GetIdentifier()
        {
            return $"{nameof(MatterTaskRecordHeaderViewItem)}-{ExtensionRowId}".GetHashCode();
        }
    }
}
