/*
 * Checks the SQL text and parameter dictionaries that GenericHandler builds for entity classes,
 * without a database. A class derived from a base entity maps to one table per class, joined on a
 * relation column. So reads join the tables, inserts write the base row first and pass its
 * identity on, and deletes remove the derived row first. Other tests cover keys supplied by the
 * object, derived values read as subselects, search lists staged in a table variable, and copying
 * row values onto objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Cabinet.Server.Server.NgDP;
using PrivaVia.Cabinet.Server.Server.SimpleNotes;
using PrivaVia.DataLifecycleManagement;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.EventLog;
using Xunit;

namespace PrivaVia.Tests.Database
{
    public class GenericHandlerTests
    {
        [Fact]
        public void Load_by_id_joins_the_table_of_each_class_in_the_chain_on_its_base_relation_column()
        {
            // Positional arguments: id 5, no where clause, 0 for no TOP, and no order. The flag is
            // false here, whereas the search test passes true and gets lock hints. The base
            // table's Id is aliased to the derived relation name EventLogId.
            var sql = new GenericHandler<PartyEventLog>().GenerateReadSql(5L, typeof(PartyEventLog), null, 0, null, out var cmdParams, false, null);

            Assert.Equal(
                "SELECT [EventLogBase].[Id] AS [EventLogId],\n[EventLogBase].[TransactionId],\n[EventLogBase].[EventLogType],\n[EventLogBase].[EventLogTypeName],\n" +
                "[EventLogBase].[EventTime],\n[EventLogBase].[Staffid],\n[EventLogBase].[LogOnUserStaffId],\n[EventLogBase].[Description],\n" +
                "[PartyEventLog].[DocId],\n[PartyEventLog].[CPR_CVR_Number]\n" +
                "FROM [PartyEventLog]\n" +
                "INNER JOIN [EventLogBase] ON [EventLogBase].[Id] = [PartyEventLog].[EventLogId]\n" +
                "WHERE [EventLogBase].[Id] = @id", sql);
            Assert.Equal(5L, cmdParams["@id"]);
        }

        [Fact]
        public void Insert_writes_the_base_row_first_and_hands_its_identity_to_the_derived_row()
        {
            // EventLogId is set to 9 here but is not sent, because the derived row takes its
            // relation value from @identity.
            var entry = new PartyEventLog(null, default, "made", 12, null) { EventLogId = 9 };

            // SCOPE_IDENTITY captures the base row's new Id in @identity. That value fills the
            // derived row's EventLogId and is selected back as the statement's result.
            var sql = new GenericHandler<PartyEventLog>().GenerateInsertSql(entry, out var cmdParams);

            Assert.Equal(
                "INSERT INTO [EventLogBase] ([TransactionId], [EventLogType], [EventLogTypeName], [EventTime], [Staffid], [LogOnUserStaffId], [Description]) " +
                "VALUES (@TransactionId, @EventLogType, @EventLogTypeName, @EventTime, @Staffid, @LogOnUserStaffId, @Description);\n" +
                "DECLARE @identity NUMERIC(38, 0) = SCOPE_IDENTITY();\n" +
                "INSERT INTO [PartyEventLog] ([EventLogId], [DocId], [CPR_CVR_Number]) VALUES (@identity, @DocId, @CPR_CVR_Number);\n" +
                "SELECT @identity;", sql);
            Assert.False(cmdParams.ContainsKey("@EventLogId"));
            Assert.Equal("made", cmdParams["@Description"]);
            // A null property stays null in the dictionary. AddParamsToCommand turns such nulls
            // into DBNull, as the DLM test shows.
            Assert.Null(cmdParams["@CPR_CVR_Number"]);
        }

        [Fact]
        public void Delete_removes_the_derived_row_before_the_base_row()
        {
            // The derived row is deleted first, because it points to the base row through
            // EventLogId. Both statements reuse the one @id parameter.
            var sql = new GenericHandler<PartyEventLog>().GenerateDeleteSql(3L, out var cmdParams);

            Assert.Equal(
                "DELETE FROM [PartyEventLog] WHERE [EventLogId] = @id;\n" +
                "DELETE FROM [EventLogBase] WHERE [Id] = @id;\n", sql);
            Assert.Equal(3L, cmdParams["@id"]);

            // With a version only that version's row goes.
            Assert.Equal("DELETE FROM [SimpleNote] WHERE [Id] = @id AND [Version] = @version;\n", new GenericHandler<SimpleNote>().GenerateDeleteSql("n1", out var versioned, 2));
            Assert.Equal(2, versioned["@version"]);
        }

        [Fact]
        public void An_organization_folder_is_created_with_its_node_type_which_is_not_updated()
        {
            // The folder type is a nested non-public class, so both it and its handler are reached
            // by reflection. CreateInstance with true allows its non-public constructor.
            var folderType = typeof(EsdhOrganizationFolderHandler).GetNestedType("EsdhOrganizationFolder", BindingFlags.NonPublic);
            var folder = (NodeBase)Activator.CreateInstance(folderType, true);
            folder.Name = "Finance";
            folder.parentId = 4;
            var handler = Activator.CreateInstance(typeof(GenericHandler<>).MakeGenericType(folderType), null, null, null);
            // Reflection writes the out parameter back into args[1]. It is read after the insert
            // call and cleared before the update call.
            var args = new object[] { folder, null };

            var sql = (string)handler.GetType().GetMethod("GenerateInsertSql").Invoke(handler, args);

            Assert.StartsWith("INSERT INTO [node] ([Name], [parentId], [NodeType], [DisplayIndex], [BinnedBy], [BinnedDate]) VALUES (@Name, @parentId, @NodeType, ", sql);
            // NodeType is written on insert with the folder's own type, EsdhOrganizationFolder.
            Assert.Equal(NodeTypes.EsdhOrganizationFolder, ((Dictionary<string, object>)args[1])["@NodeType"]);
            args[1] = null;
            // The update statement leaves NodeType out, so updates through this SQL keep the
            // stored node type.
            Assert.DoesNotContain("NodeType", (string)handler.GetType().GetMethod("GenerateUpdateSql").Invoke(handler, args));

            // Read back, a node type column is left to the class, which has no setter for it.
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("NodeType", typeof(int));
            var read = new Folder();
            // The row's DocumentLink value is ignored, and the Folder reports its own type,
            // Folder.
            GenericHandler<Folder>.AddValuesToObject(read, table.Rows.Add("Finance", (int)NodeTypes.DocumentLink));
            Assert.Equal(("Finance", NodeTypes.Folder), (read.Name, read.NodeType));
        }

        [Fact]
        public void NgDP_dossier_data_is_saved_under_the_dossiers_own_node_id()
        {
            // NgDPDossierData has no identity: its key DossierNodeId is inserted from the object
            // and selected back. The 42 passed in is held as a long.
            var sql = new GenericHandler<NgDPDossierData>().GenerateInsertSql(new NgDPDossierData(42, default, default, true, default), out var cmdParams);

            Assert.Equal("INSERT INTO [NgDPDossierData] ([DossierNodeId], [PostType], [Replyability], [SendAsMandatory], [MainDocument]) " +
                         "VALUES (@DossierNodeId, @PostType, @Replyability, @SendAsMandatory, @MainDocument);\nSELECT @DossierNodeId;", sql);
            Assert.Equal(42L, cmdParams["@DossierNodeId"]);
        }

        [Fact]
        public void Search_reads_derived_values_as_subselects_and_leaves_them_out_when_asked()
        {
            var handler = new GenericHandler<DBAppSettingLogEntry>();

            // The arguments give TOP (10), a literal where clause and an order. True in the slot
            // after the out dictionary adds the UPDLOCK, ROWLOCK hint.
            var sql = handler.GenerateReadSql(null, typeof(DBAppSettingLogEntry), "DBAppSettingItemId = @itemId", 10, "LogTime DESC", out var cmdParams, true, null);

            Assert.StartsWith("SELECT TOP (10) [DBAppSettingLogEntry].[Id],", sql);
            Assert.Contains("(SELECT docTitle FROM [User] WHERE [User].StaffId = DBAppSettingLogEntry.StaffId) AS [UserDocTitle]", sql);
            Assert.EndsWith("FROM [DBAppSettingLogEntry] WITH (UPDLOCK, ROWLOCK)\nWHERE DBAppSettingItemId = @itemId\nORDER BY LogTime DESC", sql);
            // The where clause arrives as plain text, so its @itemId is not in the dictionary and
            // the caller must add it.
            Assert.Empty(cmdParams);

            // Setting includeDerivedValues to false drops the UserDocTitle subselect, and a null
            // where clause gives no WHERE at all.
            var plain = handler.GenerateReadSql(null, typeof(DBAppSettingLogEntry), null, 0, null, out _, false, null, includeDerivedValues: false);
            Assert.DoesNotContain("docTitle", plain);
            Assert.DoesNotContain("WHERE", plain);
        }

        [Fact]
        public void Update_sets_the_stored_columns_by_key_but_not_the_key_or_derived_values()
        {
            // UserDocTitle is a derived value, filled by a subselect when reading, so setting it
            // has no effect on the update.
            var entry = new DBAppSettingLogEntry { Id = 4, DBAppSettingItemId = 2, NewValue = "x", UserDocTitle = "Someone" };

            var sql = new GenericHandler<DBAppSettingLogEntry>().GenerateUpdateSql(entry, out var cmdParams);

            Assert.StartsWith("UPDATE [DBAppSettingLogEntry] SET [DBAppSettingItemId] = @DBAppSettingItemId, ", sql);
            Assert.EndsWith(" WHERE [Id] = @id;\n", sql);
            // The key appears only in the WHERE clause, never in the SET list.
            Assert.DoesNotContain("[Id] =", sql.Substring(0, sql.IndexOf(" WHERE")));
            Assert.DoesNotContain("UserDocTitle", sql);
            Assert.Equal(4, cmdParams["@id"]);
            Assert.Equal("x", cmdParams["@NewValue"]);
        }

        [Fact]
        public void Search_list_sql_gets_the_top_and_where_clause_and_the_objects_are_read_through_the_result_join()
        {
            var handler = new GenericHandler<DLMBatchState>();

            // Trace: {0} in the preselect format becomes TOP (50) and {1} becomes the newline-led
            // WHERE clause. The declaration text goes in front, and the outer select reads the
            // rows through the given join to @list, ordered by q.Id.
            var sql = handler.GenerateSearchSql(null, typeof(DLMBatchState), null, "State <> 7", 50, "q.Id", out _,
                "INSERT INTO @list SELECT {0} Id FROM DLMBatchState {1}", "JOIN @list q ON q.Id = DLMBatchState.Id", false, out var outerPreSelect, "DECLARE @list TABLE (Id int)");

            Assert.StartsWith("DECLARE @list TABLE (Id int)\nINSERT INTO @list SELECT TOP (50) Id FROM DLMBatchState \nWHERE State <> 7\nSELECT [DLMBatchState].[Id],", sql);
            Assert.EndsWith("FROM [DLMBatchState]\nJOIN @list q ON q.Id = DLMBatchState.Id\nORDER BY q.Id", sql);
            // No outer preselect is produced for this call.
            Assert.Null(outerPreSelect);
        }

        [Fact]
        public void DLM_batch_state_is_created_with_its_state_as_a_number_and_a_class_without_relation_reads_its_own_table()
        {
            var state = new DLMBatchState { State = DLMBatchStateType.ExtractSelected, BatchSelectionCodition = "1=1" };
            // Only the parameters are kept; the returned SQL is not checked here.
            new GenericHandler<DLMBatchState>().GenerateInsertSql(state, out var cmdParams);
            var cmd = new SqlCommand();

            GenericHandler<DLMBatchState>.AddParamsToCommand(cmd, cmdParams);

            // The enum is passed as its number, with ExtractSelected being 1. The null
            // LastDocumentContentId becomes DBNull.Value, and no @Id parameter is added.
            Assert.Equal(1, cmd.Parameters["@State"].Value);
            Assert.Equal(System.DBNull.Value, cmd.Parameters["@LastDocumentContentId"].Value);
            Assert.False(cmd.Parameters.Contains("@Id"));

            // DLMState has no base relation, so the read selects from its own table with no join.
            var read = new GenericHandler<DLMState>().GenerateReadSql(1, typeof(DLMState), null, 0, null, out _, false, null);
            Assert.Equal("SELECT [DLMState].[Id],\n[DLMState].[State]\nFROM [DLMState]\nWHERE [DLMState].[Id] = @id", read);
        }

        [Fact]
        public void Values_from_a_row_are_converted_to_the_property_types_and_missing_columns_are_left_alone()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(long));
            table.Columns.Add("State", typeof(int));
            table.Columns.Add("LastDocumentContentId", typeof(int));
            table.Rows.Add(7L, 7, System.DBNull.Value);
            var state = new DLMBatchState { LastDocumentContentId = 3, BatchSelectionCodition = "kept" };

            // Worked example: the long 7 becomes the int Id, the int 7 becomes the enum value
            // Completed, and DBNull becomes null. BatchSelectionCodition has no column, so it
            // keeps 'kept'.
            GenericHandler<DLMBatchState>.AddValuesToObject(state, table.Rows[0]);

            Assert.Equal(7, state.Id);
            Assert.Equal(DLMBatchStateType.Completed, state.State);
            Assert.Null(state.LastDocumentContentId);
            Assert.Equal("kept", state.BatchSelectionCodition);
        }
    }
}
