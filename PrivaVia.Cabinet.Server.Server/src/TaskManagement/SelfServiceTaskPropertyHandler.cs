/*
 * Loads and stores self-service task properties and their record properties in two tables, with
 * one generic handler per table. Save inserts the parent row first and uses its generated key for
 * each record row. The readers fetch parent rows first, then fetch the record rows in a single
 * batch and group them by ParentProperty_Id, so each property gets its own list without a query
 * per property.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class SelfServiceTaskPropertyHandler
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(MailReceiverHandler));

        protected GenericHandler<SelfServiceTaskProperty> PropertyHandler { get; set; }
        protected GenericHandler<SelfServiceTaskRecordProperty> RecordPropertyHandler { get; set; }

        public SelfServiceTaskPropertyHandler()
        {
            PropertyHandler = new GenericHandler<SelfServiceTaskProperty>();
            RecordPropertyHandler = new GenericHandler<SelfServiceTaskRecordProperty>();
        }

        public void Save(SelfServiceTaskProperty property)
        {
            // The key returned by Create must be known before the children are inserted, because
            // each record row stores it as ParentProperty_Id.
            var id = (long)PropertyHandler.Create(property);
            foreach (var record in property.RecordProperties.DefaultEmpty())
            {
                record.ParentProperty_Id = id;
                RecordPropertyHandler.Create(record);
            }
        }

        public List<SelfServiceTaskProperty> GetPropertiesForTask(long itemId)
        {
            // Filters on the owning item; the extra arguments are passed straight through, and
            // "Id" names the column used by the handler.
            var list = PropertyHandler.Read("TaskGuideTaskItem_Id = @itemId", new {itemId}, -1, "Id");
            var recordProperties = GetRecordPropertiesForListProperties(list.Select(p => p.Id));
            foreach (var p in list)
                p.RecordProperties = recordProperties[p.Id].ToList();
            return list;
        }

        public List<SelfServiceTaskProperty> GetAllPropertiesForTaskGuide(long taskGuideId)
        {
            // Covers every item of the guide in two queries: one for the properties and one for
            // all their records through a nested subquery on the same guide id.
            var list = PropertyHandler.Read("TaskGuideTaskItem_Id in (select Id from TaskGuideItem where TaskGuide_Id = @taskGuideId)", new {taskGuideId});
            var records = RecordPropertyHandler.Read("ParentProperty_Id in (select Id from TaskGuideSelfServiceTaskProperty where TaskGuideTaskItem_Id in (select Id from TaskGuideItem where TaskGuide_Id = @taskGuideId))", new { taskGuideId });
            var recordsLookup = records.ToLookup(p => p.ParentProperty_Id);
            foreach (var p in list)
                p.RecordProperties = recordsLookup[p.Id].ToList();
            return list;
        }

        /// <summary>
        /// Returns the same rows as GetPropertiesForTask but leaves RecordProperties unset,
        /// avoiding the second query.
        /// </summary>
        public List<SelfServiceTaskProperty> GetPropertiesForTaskWithoutRecordProperties(long itemId)
        {
            var list = PropertyHandler.Read("TaskGuideTaskItem_Id = @itemId", new { itemId }, -1, "Id");
            return list;
        }

        public List<SelfServiceTaskRecordProperty> GetRecordPropertiesForListProperty(long propertyId)
        {
            return RecordPropertyHandler.Read("ParentProperty_Id = @propertyId", new {propertyId}, -1, "Id");
        }

        public ILookup<long, SelfServiceTaskRecordProperty> GetRecordPropertiesForListProperties(IEnumerable<long> listProperties)
        {
            // Reads all records whose ParentProperty_Id is in the given id list, so a task with
            // three properties costs one record query, not three.
            List<SelfServiceTaskRecordProperty> list = RecordPropertyHandler.ReadFromIds(listProperties.ToList(), "ParentProperty_Id", 500);
            return list.ToLookup(m => m.ParentProperty_Id);
        }
    }
} 
