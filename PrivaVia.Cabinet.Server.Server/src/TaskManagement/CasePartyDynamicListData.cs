using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// TBL (other dynamic list) data for task of subtype CaseParty
    /// </summary>
    [Relation("TaskGuideCasePartyDynamicListData",
        BaseTypeRelationColumn = "TaskGuideTaskDynamicListData_Id")]
    public class CasePartyDynamicListData : TaskDynamicListData
    {
        /// <summary>
        /// Nullable, so a row may have no case party document.
        /// </summary>
        public int? CasePartyDocId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CasePartyDynamicListData()
            : base()
        { }

        /// <summary>
        /// Constructor using params
        /// </summary>
        /// <param name="taskGuideInstance_Id"></param>
        /// <param name="itemKey"></param>
        /// <param name="extensionRowId"></param>
        /// <param name="errorMessage"></param>
        /// <param name="casePartyDocId"></param>
        public CasePartyDynamicListData(long taskGuideInstance_Id, string itemKey, Guid? extensionRowId, string errorMessage,
            int? casePartyDocId)
            : base(taskGuideInstance_Id, itemKey, extensionRowId, errorMessage)
        {
            CasePartyDocId = casePartyDocId;
        }
    }
}
