using System;
using System.IO;
using System.Text;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.CMail;
using PrivaVia.CMail.LimilabsProvider;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Mail;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    // A mail imported into a dossier: the arguments accept only the mail delivery types and carry
    // the chosen access type over to the dossier's.
    public class ImportMailDossierArgsTests
    {
        const string Eml =
            "From: Anne Ager <anne@example.org>\r\n" +
            "To: Bo Berg <bo@example.org>\r\n" +
            "Subject: Ansøgning\r\n" +
            "Message-ID: <m2@example.org>\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "Hej.\r\n";

        [Fact]
        public void A_mail_import_takes_mail_delivery_only_and_maps_the_access_type()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".eml");
            File.WriteAllText(path, Eml, new UTF8Encoding(false));
            CMailProviders.RegisterFileProvider(new EMLProvider());
            var content = File.ReadAllBytes(path);

            using (var mail = CMailProviders.LoadFromFile(path))
            {
                var args = new ImportMailDossierArgs(mail, content, ImportMailDossierArgs.SourceTypes.UnitMailbox,
                    "Inbox", "m2", ImportAccessTypes.Involved, DeliveryTypes.Email);
                Assert.Equal(F2Dossier.AccessTypes.Involved, args.GetAccessType());
                Assert.Equal(F2Dossier.AccessTypes.All, new ImportMailDossierArgs(mail, content,
                    ImportMailDossierArgs.SourceTypes.UnitMailbox, "Inbox", "m2", ImportAccessTypes.All, DeliveryTypes.M4Mail).GetAccessType());

                var rejected = Assert.Throws<ArgumentException>(() => new ImportMailDossierArgs(mail, content,
                    ImportMailDossierArgs.SourceTypes.UnitMailbox, "Inbox", "m2", ImportAccessTypes.Involved, DeliveryTypes.BOM));
                Assert.Equal("DeliveryType", rejected.ParamName);
            }
            File.Delete(path);
        }
    }
}
