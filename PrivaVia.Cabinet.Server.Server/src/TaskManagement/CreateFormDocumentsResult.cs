/*
 * Holds the result of a form document run: the node ids of created documents and a list of changed
 * document fields. Each changed field carries its name, its value, an optional row id and a list
 * of documents. The types only carry data and do no work of their own.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class CreateFormDocumentsResult
    {
        public List<long> CreatedDocumentNodeIds { get; protected set; }
        public List<ChangedDocumentField> ChangedDocumentFields { get; protected set; }


        /// <summary>
        /// The lists are stored by reference, not copied, so later changes the caller makes to them
        /// show through here.
        /// </summary>
        public CreateFormDocumentsResult(List<long> createdDocumentNodeIds, List<ChangedDocumentField> changedDocumentFields)
        {
            CreatedDocumentNodeIds = createdDocumentNodeIds;
            ChangedDocumentFields = changedDocumentFields;
        }


        public class ChangedDocumentField
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public Guid? RowId { get; set; }
            public List<PrivaVia.Product.F2.Common.Document> Documents { get; set; }

            public ChangedDocumentField(string name, string value, Guid? rowId, List<PrivaVia.Product.F2.Common.Document> documents)
            {
                Name = name;
                Value = value;
                RowId = rowId;
                Documents = documents;
            }
        }
    }
}
