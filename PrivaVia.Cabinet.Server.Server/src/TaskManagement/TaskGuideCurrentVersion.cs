using System;
using System.Data;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// TaskGuideCurrentVersion domain entity
    /// </summary>
    [Relation("TaskGuideCurrentVersion")]
    public class TaskGuideCurrentVersion
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public string TaskGuideKey { get; protected set; }
        public string Checksum { get; protected set; }

        /// <summary>
        /// Parameterless contstructor for descendents.
        /// </summary>
        public TaskGuideCurrentVersion()
        { 
        }

        public TaskGuideCurrentVersion(string taskGuideKey, string checksum)
        {
            this.TaskGuideKey = taskGuideKey;
            this.Checksum = checksum;
        }

        /// <summary>
        /// Updates the checksum on a task guide object.
        /// </summary>
        public TaskGuideCurrentVersion UpdatedWithChecksum(string checksum)
        {
            this.Checksum = checksum;
            return this;
        }
    }

    public class TaskGuideCurrentVersionHandler
    {
        /// <summary>
        /// Generic handler.
        /// </summary>
        protected GenericHandler<TaskGuideCurrentVersion> Handler { get; set; }

        public TaskGuideCurrentVersionHandler()
        {
            this.Handler = new GenericHandler<TaskGuideCurrentVersion>(null, null, null);
        }

        /// <summary>
        /// Gets the checksum of the current task guide version for the given task guide key.
        /// If no checksum could be found, a null string is returned.
        /// </summary>
        public string GetChecksumFromTaskGuideKey( string taskGuideKey )
        {
            // The parameter is bound to the key, so the key text is never part of the SQL.
            String whereClause = "SELECT Checksum FROM TaskGuideCurrentVersion WHERE TaskGuideKey = @param1";
            DBHandler handler = new DBHandler();
            DataSet tablesLoaded = handler.SqlQuery( whereClause, taskGuideKey );

            // The key must identify at most one row; a duplicate row makes this throw, not pick
            // one.
            if ( tablesLoaded.Tables != null && tablesLoaded.Tables[ 0 ].Rows.Count > 0 )
            {
                if ( tablesLoaded.Tables[ 0 ].Rows.Count > 1 )
                {
                    throw new InvalidOperationException( String.Format( "Found more than one TaskGuideCurrentVersion for task guide key '{0}'.", taskGuideKey ) );
                }
                // The first column is Checksum, turned to text; a null database value gives an
                // empty string, not null.
                return tablesLoaded.Tables[ 0 ].Rows[ 0 ].ItemArray[ 0 ].ToString();
            }

            return null;
        }

        /// <summary>
        /// Creates a new or updates an existing taskguide current version.
        /// If the task guide key for the given task guide does not exist, a task guide current version is created.
        /// If already exists and checksum differs, only updates the checksum.
        /// Otherwise no action is performed.
        /// </summary>
        /// <param name="taskGuideKey">Current task guide key</param>
        /// <param name="checksum">Checksum of the task guide in the taskguide table.</param>
        /// <returns>True if task guide current version has been updated or created; otherwise, false.</returns>
        public bool CreateOrUpdate(string taskGuideKey, string checksum)
        {
            // Reads the single row for the key, or null when there is none.
            TaskGuideCurrentVersion taskGuideCurrentVersion = this.Handler.ReadSingleNullable( "TaskGuideKey = @param1", taskGuideKey );
            bool updated = true;

            if( taskGuideCurrentVersion == null )
            {
                // If task guide current version does not exists yet
                this.Handler.Create( new TaskGuideCurrentVersion(taskGuideKey, checksum) );
            }
            else if( taskGuideCurrentVersion.Checksum != checksum )
            {
                // If TaskGuideCurrentVerion needs to be updated
                this.Handler.Update(taskGuideCurrentVersion.UpdatedWithChecksum(checksum));
            }
            else
            {
                // If task guide current version was not updated
                updated = false;
            }

            return updated;
        }

    }
}
