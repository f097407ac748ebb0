/*
 * Stores, as a database row, a dossier node id under a task guide instance id and a condition
 * string. The handler inserts such rows and reads back the one matching an instance and condition.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using System.Linq.Expressions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideFindDossierWhereLock")]
    public class FindDossierWhereLock
    {
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideInstance_Id { get; protected set; }
        public string Condition { get; protected set; }
        public long DossierNodeId { get; protected set; }

        public FindDossierWhereLock() { }

        public FindDossierWhereLock(long taskGuideInstance_Id, string condition, long dossierNodeId)
        {
            TaskGuideInstance_Id = taskGuideInstance_Id;
            Condition = condition;
            DossierNodeId = dossierNodeId;
        }
    }
    
    public class FindDossierWhereLockHandler
    {
        protected GenericHandler<FindDossierWhereLock> Handler { get; set; }
        
        public FindDossierWhereLockHandler() {
            Handler = new GenericHandler<FindDossierWhereLock>(null);
        }

        public void Create(long taskGuideInstanceId, string condition, long dossierNodeId)
        {
            var lockData = new FindDossierWhereLock(taskGuideInstanceId, condition, dossierNodeId);
            Handler.Create(lockData);
        }

        public FindDossierWhereLock GetFromConditionNullable(long taskGuideInstanceId, string condition)
        {
            // The parameters bind in order: @param1 to the instance id and @param2 to the
            // condition text.
            var lockData = Handler.ReadSingleNullable("TaskGuideInstance_Id = @param1 and Condition = @param2", taskGuideInstanceId, condition);
            
            return lockData;
        }
    }
}
