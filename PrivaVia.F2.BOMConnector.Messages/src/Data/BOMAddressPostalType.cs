/*
 * Postal address held as separate string parts: sublocation, street name and addressing name,
 * building, floor, suite, district subdivision, post box, post code and district name.
 */
namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMAddressPostalType
    {
        public string MailDeliverySublocationIdentifier { get; set; }
        public string StreetName { get; set; }
        public string StreetNameForAddressingName { get; set; }
        public string StreetBuildingIdentifier { get; set; }
        public string FloorIdentifier { get; set; }
        public string SuiteIdentifier { get; set; } //	Lejlighed/dørnummer (evt. vær/kaj/grund-nummer)
        public string DistrictSubdivisionIdentifier {get; set; }
        public string PostOfficeBoxIdentifier { get; set; } //Postboks
        public string PostCodeIdentifier { get; set; }
        public string DistrictName { get; set; }
    }
}
