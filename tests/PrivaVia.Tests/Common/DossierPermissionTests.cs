/*
 * Checks the order in which the dossier edit rules refuse. After each new obstacle is added,
 * CanEditWithResult reports that newer one, so the active version is checked first, then write
 * access, then the lock. Document write access alone counts as edit access, but CanEdit still
 * needs the dossier checks to pass.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using Xunit;

namespace PrivaVia.Tests.Common
{
    public class DossierPermissionTests
    {
        [Fact]
        public void Editing_is_refused_for_the_first_rule_broken_and_document_write_access_passes_the_dossier_checks()
        {
            var dossier = new F2Dossier { ActiveVersion = true, WriteAccessToDossier = true };
            Assert.True(dossier.CanEdit());
            Assert.True(dossier.CanEditArchived());
            // A ParentNodeType of 11 and being in the user's bin each block CanEditArchived on
            // their own.
            dossier.ParentNodeType = 11;
            Assert.False(dossier.CanEditArchived());
            dossier.ParentNodeType = 0;
            dossier.InCurrentUsersBin = true;
            Assert.False(dossier.CanEditArchived());
            Assert.Contains("has been locked", new DossierBusinessLogic(dossier, null).CanEditDocumentsWithResult(true).Message);

            // From here on, each added obstacle is checked earlier than the previous one, so the
            // message changes every time.
            dossier.NodeLockId = 1;
            Assert.Equal("The dossier is locked.", dossier.CanEditWithResult().Message);
            dossier.WriteAccessToDossier = false;
            Assert.Equal("You do not have write access to the dossier.", dossier.CanEditWithResult().Message);
            dossier.ActiveVersion = false;
            Assert.Equal("The dossier is not the active version.", dossier.CanEditWithResult().Message);

            // HasEditAccess becomes true through document write access, but CanEdit still fails
            // because the version is not active.
            dossier.HasDocumentWriteAccess = true;
            Assert.True(dossier.HasEditAccess());
            Assert.False(dossier.CanEdit());
        }

        [Fact]
        public void A_new_version_is_refused_on_a_dossier_version_that_is_not_active_even_with_write_access()
        {
            var dossier = new F2Dossier { ActiveVersion = false, WriteAccessToDossier = true };
            Assert.Equal("The dossier is not the active version.", new DossierBusinessLogic(dossier, null).CanCreateNewVersion(null).Message);
        }
    }
}
