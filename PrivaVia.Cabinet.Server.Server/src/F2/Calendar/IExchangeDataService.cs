/*
 * Contract for Exchange data: adding, reading and updating it, checking an Exchange entry id for
 * an earlier mail import, and returning meeting documents as raw bytes.
 */
using PrivaVia.Product.F2.Common.Calendar;

namespace PrivaVia.Cabinet.Server.Server.F2.Calendar
{
    public interface IExchangeDataService
    {
        void AddExchangeData(AddExchangeDataArguments arguments);

        ExchangeData GetExchangeData(GetExchangeDataArguments arguments);

        byte[] GetMeetingDocumentFromDossier(GetExchangeDataArguments arguments);

        byte[] GetNewestMeetingDocumentFromAppointmentEntryId(GetExchangeDataArguments arguments);

        long? MailAlreadyImportedFromExchange(string entryId);

        void UpdateExchangeData(UpdateExchangeDataArguments arguments);
    }
}
