using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class ExceptionMessageTests
    {
        [Fact]
        public void A_validation_error_shows_its_errors_and_property_errors_after_the_main_message_also_on_the_client()
        {
            var code = new StatusCode(new List<Error>
            {
                new Error(FormatedString.FromRaw("Navn mangler")),
                new Error(FormatedString.FromRaw("Ugyldig kontakt"), new PropertyError("Email", FormatedString.FromRaw("Ugyldig e-mail"))),
            });
            var thrown = new ValidationException(FormatedString.FromRaw("Kan ikke gemme"), code) { MessageForUsers = "Ret felterne" };

            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, thrown);
            stream.Position = 0;
            var received = (ValidationException)formatter.Deserialize(stream);

            Assert.Equal("Kan ikke gemme (Navn mangler, Ugyldig kontakt (Ugyldig e-mail))", received.Message);
            Assert.Equal("Kan ikke gemme", received.MainMessage);
            Assert.Equal("Ret felterne", received.MessageForUsers);
            Assert.Equal("Navn mangler. Ugyldig kontakt (Ugyldig e-mail)", code.ToString());
        }

        [Fact]
        public void Confirmation_and_conversion_exceptions_tell_the_user_each_case()
        {
            var mass = new MassUserConfirmationException<int>("Bekræft", new Dictionary<int, UserConfirmationException>
            {
                [1] = new UserConfirmationException("Sagen er lukket", "Luk"),
                [2] = new UserConfirmationException("Sagen har bilag", "Bilag"),
            });
            Assert.Equal("1:\nSagen er lukket\n\n2:\nSagen har bilag", mass.AskUserMessage);
            Assert.Equal("Bekræft", mass.AskUserCaption);

            Assert.Equal("The file is empty", new KnownPdfConversionException(KnownPdfConversionException.ErrorTypes.EmptyFile).Message);
        }
    }
}
