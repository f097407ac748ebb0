using System;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Tests.Database;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Folders
{
    public class FolderHandlerTests
    {
        // The folder tree and a dossier's folders walk the folders under a node: a deleted folder right under it is left out
        // like a deleted one further down (the statements are recorded, not run: no SQL Server here).
        [Fact]
        public void Deleted_folders_directly_under_the_node_are_left_out_of_the_tree_and_of_a_dossiers_folders()
        {
            using (var recorder = new StatementRecorder())
            using (new CurrentUserImpersonator(new EsdhUserInfo { StaffId = 7 }))
            {
                var folders = new FolderHandler();
                Assert.ThrowsAny<IndexOutOfRangeException>(() => folders.GetAllSubFolders(4));
                Assert.ThrowsAny<IndexOutOfRangeException>(() => folders.GetFoldersForADossier(9, 4));

                Assert.Equal(2, recorder.Statements.Count);
                foreach (var sql in recorder.Statements)
                    Assert.Contains("deleted is null", sql.Substring(0, sql.IndexOf("union all")), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
