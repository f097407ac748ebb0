/*
 * Extends the base dynamic list data with a matter's active dossier node and its dossier node ids,
 * stored in a separate table joined through TaskGuideTaskDynamicListData_Id. The node ids are
 * persisted as one separator-joined string.
 */
using PrivaVia.Database.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideMatterDynamicListData", BaseTypeRelationColumn = "TaskGuideTaskDynamicListData_Id")]
    public class MatterDynamicListData : TaskDynamicListData
    {
        public static char DossierNodeIdSeparator = ';';

        #region Properties
        public long? ActiveDossierNodeId { get; set; }
        public string DossierNodeIds { get; set; }
        #endregion

        public MatterDynamicListData() { }

        /// <summary>
        /// Joins the ids with DossierNodeIdSeparator: {5, 12} becomes "5;12". A null or empty
        /// sequence is stored as null, not as an empty string.
        /// </summary>
        public MatterDynamicListData(
            long taskGuideInstance_Id,
            string itemKey,
            System.Guid? extensionRowId,
            string errorMessage,
            long? activeDossierNodeId,
            System.Collections.Generic.IEnumerable<long> dossierNodeIds) : this(
            taskGuideInstance_Id,
            itemKey,
            extensionRowId,
            errorMessage,
            activeDossierNodeId,
            dossierNodeIds != null && dossierNodeIds.Any()
                ? string.Join(DossierNodeIdSeparator.ToString(), dossierNodeIds.Select(x => x.ToString()))
                : null)
        {
        }

        /// <summary>
        /// Stores dossierNodeIds as given, without checking its format.
        /// </summary>
        public MatterDynamicListData(
            long taskGuideInstance_Id,
            string itemKey,
            System.Guid? extensionRowId,
            string errorMessage,
            long? activeDossierNodeId,
            string dossierNodeIds) : base(taskGuideInstance_Id, itemKey, extensionRowId, errorMessage)
        {
            ActiveDossierNodeId = activeDossierNodeId;
            DossierNodeIds = dossierNodeIds;
        }
    }
}
