using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    using Utility = PrivaVia.StringUtility.Utility;

    /// <summary>
    /// Handles reading, creation and maintenance of rows of dbo.ExtensionSearchData.
    /// </summary>
    public class ExtensionSearchDataHandler : NotificationReceiver
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// The max length of a text field.
        /// </summary>
        public static readonly int MaxTextFieldLength = 220;

        /// <summary>
        /// The database handler used for accessing database table ExtensionSearchData.
        /// </summary>
        protected GenericHandler<ExtensionSearchData> Handler;

        /// <summary>
        /// Built lazily on first access and then kept for the process; there is no locking, so
        /// concurrent first calls may each build one.
        /// </summary>
        private static ExtensionSearchDataMapping _searchDataMapping;

        /// <summary>
        /// Singleton property that gets or initializes the means of mapping processes and columns to numbered search fields in ExtensionSearchData.
        /// </summary>
        public static ExtensionSearchDataMapping SearchDataMapping
        {
            get
            {
                if (_searchDataMapping == null)
                {
                    _searchDataMapping = ReadSearchDataMappingFromConfig();
                }

                return _searchDataMapping;
            }
        }

        private static ExtensionSearchDataMapping ReadSearchDataMappingFromConfig()
        {
            var mapping = new ExtensionSearchDataMapping();

            var config = ExtensionSearchDataMappingSection.GetConfig();
            // GetConfig never returns null, so a missing section gives an empty mapping.
            if (config != null)
            {
                try
                {
                    if (config.CaseMappings != null)
                    {
                        foreach (ColumnMappingElement colMapping in config.CaseMappings)
                        {
                            // Case and dossier mappings are validated the same way; a bad field
                            // number throws InvalidOperationException and is not wrapped by the
                            // catch below.
                            var fieldType = ExtensionSearchFieldReference.GetFieldType(colMapping.FieldType, colMapping.ProcessName, colMapping.ColumnName);
                            CheckFieldTypeSize(fieldType, colMapping);
                            mapping.AddCaseMapping(colMapping.ProcessName, colMapping.ColumnName, colMapping.Title, 
                                colMapping.FieldNumber, fieldType, colMapping.EnumTypeId,
                                colMapping.ExternalIdForEnum, colMapping.DataTemplate);
                        }
                    }

                    if (config.DossierMappings != null)
                    {
                        foreach (ColumnMappingElement colMapping in config.DossierMappings)
                        {
                            var fieldType = ExtensionSearchFieldReference.GetFieldType(colMapping.FieldType, colMapping.ProcessName, colMapping.ColumnName);
                            CheckFieldTypeSize(fieldType, colMapping);
                            mapping.AddDossierMapping(colMapping.ProcessName, colMapping.ColumnName, colMapping.Title, 
                                colMapping.FieldNumber, fieldType, colMapping.EnumTypeId,
                                colMapping.ExternalIdForEnum, colMapping.DataTemplate);
                        }
                    }
                } catch (ExtensionSearchDataMappingConfigurationException e)
                {
                    // The message is wrapped with the section name so the config error is easy to
                    // find; the original exception is kept as the inner exception.
                    throw new ExtensionSearchDataMappingConfigurationException(string.Format("Error in server configuration (extensionSearchDataMapping): {0}", e.Message), e);
                }
            }

            return mapping;
        }

        private static void CheckFieldTypeSize(ExtensionSearchFieldReference.FieldTypeEnum fieldType, ColumnMappingElement mapping)
        {
            // String (text) has 10 numbered columns and the other types 5, so FieldNumber 11 is rejected
            // for text and 6 for int.
            int maxSize = fieldType == ExtensionSearchFieldReference.FieldTypeEnum.String ? 10 : 5;
            int fieldNo = mapping.FieldNumber;
            if (fieldNo < 1 || fieldNo > maxSize) throw new System.InvalidOperationException(
                $"Invalid field number {fieldNo} for extension search mapping of process '{mapping.ProcessName}' and column '{mapping.ColumnName}'. Field number must be in the range [1..{maxSize}].");
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExtensionSearchDataHandler()
        {
            Handler = new GenericHandler<ExtensionSearchData>(this);
        }

        /// <summary>
        /// Pre-create trigger that truncates text fields to fit column length.
        /// </summary>
        /// <param name="obj"></param>
        public override void BeforeCreate(object obj)
        {
            // Texts are truncated before the save, so values stored in the database fit the
            // column.
            TruncateTexts((ExtensionSearchData) obj);
            base.BeforeCreate(obj);
        }

        /// <summary>
        /// Pre-update trigger that truncates text fields to fit column length.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="original"></param>
        public override void BeforeUpdate(object obj, object original)
        {
            TruncateTexts((ExtensionSearchData)obj);
            base.BeforeUpdate(obj, original);
        }

        private void TruncateTexts(ExtensionSearchData searchData)
        {
            if (searchData != null)
            {
                // Values longer than MaxTextFieldLength (220) are cut and given a "..." suffix.
                searchData.Text1 = Utility.Truncate(searchData.Text1, MaxTextFieldLength, "...");
                searchData.Text2 = Utility.Truncate(searchData.Text2, MaxTextFieldLength, "...");
                searchData.Text3 = Utility.Truncate(searchData.Text3, MaxTextFieldLength, "...");
                searchData.Text4 = Utility.Truncate(searchData.Text4, MaxTextFieldLength, "...");
                searchData.Text5 = Utility.Truncate(searchData.Text5, MaxTextFieldLength, "...");
                searchData.Text6 = Utility.Truncate(searchData.Text6, MaxTextFieldLength, "...");
                searchData.Text7 = Utility.Truncate(searchData.Text7, MaxTextFieldLength, "...");
                searchData.Text8 = Utility.Truncate(searchData.Text8, MaxTextFieldLength, "...");
                searchData.Text9 = Utility.Truncate(searchData.Text9, MaxTextFieldLength, "...");
                searchData.Text10 = Utility.Truncate(searchData.Text10, MaxTextFieldLength, "...");
            }
        }

        /// <summary>
        /// Returns the ExtensionSearchData corresponding to a nodeId, or null if no search data exists.
        /// </summary>
        /// <param name="nodeId">Id of node to check for existing extension search data.</param>
        public ExtensionSearchData Get(long nodeId)
        {
            return Handler.ReadSingleNullable("nodeId = @param1", nodeId);
        }

        /// <summary>
        /// Creates a new row of ExtensionSearchData or updates an existing row with DB values from supplied args.
        /// </summary>
        /// <param name="nodeId">NodeId for which to insert/update search data.</param>
        /// <param name="args">Data to insert/update search data with. If null or without any DB values, nothing is done.</param>
        public void CreateOrMergeWithExisting(long nodeId, ExtensionSearchDataArgs args)
        {
            // Null args, or args with all four arrays null, leave any stored search data
            // untouched.
            if (args == null || (args.BoolColumns == null && args.IntColumns == null && args.StringColumns == null && args.DateTimeColumns == null))
                return;

            bool create = false;

            var searchData = Get(nodeId);
            if (searchData == null)
            {
                searchData = new ExtensionSearchData {NodeId = nodeId};
                create = true;
            }

            // A non-null array replaces all five values, so null entries clear existing values.
            // Null arrays keep the stored values for that type.
            if (args.BoolColumns != null)
            {
                searchData.Bool1 = args.BoolColumns[0];
                searchData.Bool2 = args.BoolColumns[1];
                searchData.Bool3 = args.BoolColumns[2];
                searchData.Bool4 = args.BoolColumns[3];
                searchData.Bool5 = args.BoolColumns[4];
            }

            if (args.IntColumns != null)
            {
                searchData.Int1 = args.IntColumns[0];
                searchData.Int2 = args.IntColumns[1];
                searchData.Int3 = args.IntColumns[2];
                searchData.Int4 = args.IntColumns[3];
                searchData.Int5 = args.IntColumns[4];
            }

            // Unlike the other types, an array of only nulls leaves the stored texts as they are,
            // so texts cannot be cleared this way.
            if (args.StringColumns != null && !args.StringColumns.All(c => c == null))
            {
                searchData.Text1 = args.StringColumns[0];
                searchData.Text2 = args.StringColumns[1];
                searchData.Text3 = args.StringColumns[2];
                searchData.Text4 = args.StringColumns[3];
                searchData.Text5 = args.StringColumns[4];
                searchData.Text6 = args.StringColumns[5];
                searchData.Text7 = args.StringColumns[6];
                searchData.Text8 = args.StringColumns[7];
                searchData.Text9 = args.StringColumns[8];
                searchData.Text10 = args.StringColumns[9];
            }

            if (args.DateTimeColumns != null)
            {
                searchData.DateTime1 = args.DateTimeColumns[0];
                searchData.DateTime2 = args.DateTimeColumns[1];
                searchData.DateTime3 = args.DateTimeColumns[2];
                searchData.DateTime4 = args.DateTimeColumns[3];
                searchData.DateTime5 = args.DateTimeColumns[4];
            }

            // The select then create is not atomic; two concurrent calls for a new node may both
            // try to create.
            if (create)
                Handler.Create(searchData);
            else
                Handler.Update(searchData);
        }

        /// <summary>
        /// Copies extension search data from an existing node to a new node, if it exists.
        /// </summary>
        /// <param name="nodeId">NodeId from which search data should be copied. If it has no search data, nothing will be copied.</param>
        /// <param name="newVersionNodeId">NodeId to which search data should be copied.</param>
        internal void CopyToNewVersion(long nodeId, long newVersionNodeId)
        {
            var ext = Get(nodeId);
            if (ext != null)
            {
                // The loaded object is reused with a changed NodeId and inserted as a new row, so
                // the source row is not changed in the database.
                ext.NodeId = newVersionNodeId;
                Handler.Create(ext);
            }
        }

        /// <summary>
        /// Copies extension search data from an existing node to another existing node, overwriting any search data for the target node version.
        /// </summary>
        /// <param name="nodeId">NodeId from which the extension data should be copied. If it has no search data, nothing will be copied.</param>
        /// <param name="existingVersionNodeId">NodeId to which extension data should be copied, overwriting existing search data for this node.</param>
        public void CopyToExistingVersion(long nodeId, long existingVersionNodeId)
        {
            // The old target data is deleted first; if the source has no search data, the target
            // ends up with none.
            Handler.Delete("nodeId = @param1", existingVersionNodeId);
            CopyToNewVersion(nodeId, existingVersionNodeId);
        }
    }
}
