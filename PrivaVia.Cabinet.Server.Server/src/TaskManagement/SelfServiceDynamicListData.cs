/*
 * Persists a self-service entry of a task's dynamic list, adding an instance key, URL and optional
 * expiry to the base list data.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Rows link to their base TaskGuideTaskDynamicListData row through the named column.
    /// </summary>
    [Relation("TaskGuideSelfServiceDynamicListData", BaseTypeRelationColumn = "TaskGuideTaskDynamicListData_Id")]
    public class SelfServiceDynamicListData : TaskDynamicListData
    {
        public string InstanceKey { get; set; }
        public string Url { get; set; }
        public DateTime? ExpirationDate { get; set; }

        public SelfServiceDynamicListData()
        {
        }

        /// <summary>
        /// The first four arguments fill the base list data; the last three belong to this type.
        /// </summary>
        public SelfServiceDynamicListData(long taskGuideInstance_Id, string itemKey, Guid? extensionRowId, string errorMessage, string instanceKey, string url, DateTime? expirationDate)
            : base(taskGuideInstance_Id, itemKey, extensionRowId, errorMessage)
        {
            InstanceKey = instanceKey;
            Url = url;
            ExpirationDate = expirationDate;
        }
    }
}
