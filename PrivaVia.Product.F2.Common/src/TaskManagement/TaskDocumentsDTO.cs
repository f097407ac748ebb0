/*
 * Holds a task's documents and splits them by data source record. Documents are keyed by
 * RecordGuid. Those left at Guid.Empty are treated as outer documents, and their references are
 * appended to the group of each requested data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskDocumentsDTO
    {
        public List<TaskDocumentDTO> TaskDocuments { get; set; }

        /// <summary>
        /// Starts with an empty list, so Add and ToNullableDictionary can use TaskDocuments
        /// directly.
        /// </summary>
        public TaskDocumentsDTO() : this(new List<TaskDocumentDTO>())
        {

        }

        /// <summary>
        /// Stores the given list itself, so later additions also change the caller's list.
        /// </summary>
        public TaskDocumentsDTO(List<TaskDocumentDTO> taskDocuments)
        {
            TaskDocuments = taskDocuments;
        }

        private void Add(TaskDocumentsDTO additional)
        {
            TaskDocuments.AddRange(additional.TaskDocuments);
        }

        public NullableDictionary<Guid, TaskDocumentsDTO> ToNullableDictionary(IEnumerable<Guid> dataSourceGuids)
        {
            // Groups documents by RecordGuid into one new TaskDocumentsDTO per distinct key;
            // TaskDocuments must be non-null.
            var tableTaskDocumentsDict = new NullableDictionary<Guid, TaskDocumentsDTO>(TaskDocuments.ToLookup(dto => dto.RecordGuid)
                                                                                                      .ToDictionary(x => x.Key, x => new TaskDocumentsDTO(x.ToList())));

            var taskDocumentsForOuter = tableTaskDocumentsDict[Guid.Empty];

            if (dataSourceGuids != null)
            {
                // Each data source gets a group, created empty when the lookup yields null, and
                // the outer documents are then appended to it. For example, two outer documents
                // and guid A holding one document leave A with three.
                foreach (var guid in dataSourceGuids)
                {
                    var taskDocumentsForTable = tableTaskDocumentsDict[guid];
                    if (taskDocumentsForTable == null)
                    {
                        taskDocumentsForTable = new TaskDocumentsDTO();
                        tableTaskDocumentsDict[guid] = taskDocumentsForTable;
                    }
                    if (taskDocumentsForOuter != null)
                    {
                        taskDocumentsForTable.Add(taskDocumentsForOuter);
                    }
                }
            }

            return tableTaskDocumentsDict;
        }
    }

    [XmlInclude(typeof(ItemKeyTaskDocumentDTO))]
    [XmlInclude(typeof(DataFieldTaskDocumentDTO))]
    public class TaskDocumentDTO
    {
        public Guid RecordGuid { get; set; } = Guid.Empty;
        public string Title { get; set; }

        public TaskDocumentType Type { get; set; }

        public List<TaskGuideDocumentInfo> Documents { get; set; } = new List<TaskGuideDocumentInfo>();
    }
}
