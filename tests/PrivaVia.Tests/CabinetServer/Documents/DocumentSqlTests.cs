/*
 * Each test runs one data-access call inside a StatementRecorder and compares the single recorded
 * statement with the expected SQL. The parameters are appended after a newline as "name : Type =
 * value", joined by "; ". Calls that read rows throw IndexOutOfRangeException because nothing is
 * run, so only the statement is asserted. The last test forces the DLM state to Installed through
 * a private static property and resets it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.DataLifecycleManagement;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Tests.Database;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Documents
{
    // The documents' SQL as the server builds it, checked against the mappings without SQL Server:
    // DBHandler hands each statement to its APM client, which here records it instead of running it (StatementRecorder).
    public class DocumentSqlTests
    {
        [Fact]
        public void Document_content_is_looked_up_by_md5_and_file_extension()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so no count comes back and the content is reported as missing.
                Assert.False(new DocumentContentHandler().ContentExistsInDocumentContent("9e107d9d", ".docx"));
                Assert.Equal("SELECT COUNT(*)\nFROM [DocumentContent]\nWHERE Md5 = @md5 AND FileExtension = @fileExtension\n" +
                             "@md5 : String = 9e107d9d; @fileExtension : String = .docx", Assert.Single(recorder.Statements));
            }
        }

        [Fact]
        public void A_documents_dossier_title_is_read_from_EsdhDossierBase_and_its_case_through_the_dossiers_parent_node()
        {
            using (var recorder = new StatementRecorder())
            {
                // Nothing runs, so the rows are missing.
                Assert.ThrowsAny<IndexOutOfRangeException>(() => DocHandler.GetDocumentsByWhereClause("Documents.DocumentId = @id", new[] { new SqlParameter("@id", 7L) },
                    false, true, null, includeDossierInfo: true, includeCaseInfo: true));

                var sql = Assert.Single(recorder.Statements);
                // The dossier title is read from EsdhDossierBase, not from the F2Dossier row.
                Assert.Contains(", dossierBase.Title DossierTitle, dossier.DocumentNumber DossierDocumentNumber, f2case.F2CaseNumber F2CaseNumber from Documents d", sql);
                // The joins go from the document's node to its parent dossier (active version
                // only), then to EsdhDossierBase for the title, and from the dossier's node to its
                // parent case.
                Assert.Contains("left join F2Dossier dossier on dossier.NodeId = n.parentid and dossier.ActiveVersion = 1 left join EsdhDossierBase dossierBase on dossierBase.NodeId = dossier.NodeId" +
                                " left join Node dossierNode on dossierNode.id = dossier.NodeId left join F2Case f2case on f2case.NodeId = dossierNode.parentid", sql);
                // The case is reached through the node tree, so no CaseNodeId column appears.
                Assert.DoesNotContain("CaseNodeId", sql);
            }
        }

        [Fact]
        public void A_transformed_pdf_is_read_with_its_converter_from_TransformedDocs_through_the_DLM_function_when_DLM_is_installed()
        {
            // A private static property of DLMStateHandler, set by reflection so that DLM counts
            // as installed for this test only.
            var dlmState = typeof(DLMStateHandler).GetProperty("_currentDlmState", BindingFlags.NonPublic | BindingFlags.Static);
            dlmState.SetValue(null, new DLMState { State = DLMStateType.Installed });
            try
            {
                using (var recorder = new StatementRecorder())
                {
                    Assert.ThrowsAny<IndexOutOfRangeException>(() => DocHandler.GetTransformedDoc(out byte[] _, out string _, 12L, Transform.ManualPdf, null, true));

                    // Content comes from dbo.GetTransformedDocContentDLM rather than straight from
                    // the table, with ConverterSource read beside it. The document id is recorded
                    // as Int64 and the transform enum as Int32.
                    Assert.Equal("select top 1 tdc.Content, t.ConverterSource from TransformedDocs t\n" +
                                 "cross apply (select content from dbo.GetTransformedDocContentDLM(t.DocumentId, t.Transformation)) tdc\n" +
                                 "where t.DocumentId = @documentId and t.Transformation = @transformation\n" +
                                 $"@documentId : Int64 = 12; @transformation : Int32 = {(int)Transform.ManualPdf}", Assert.Single(recorder.Statements));
                }
            }
            finally
            {
                // Cleared in finally so the forced state does not carry over to other tests.
                dlmState.SetValue(null, null);
            }
        }
    }
}
