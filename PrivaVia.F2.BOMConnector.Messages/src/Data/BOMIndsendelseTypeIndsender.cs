/*
 * Contact details: name, email and phone text, two boolean indicators tied to phone and email
 * contact, an identification string and a postal address.
 */
namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMIndsendelseTypeIndsender
    {
        public string NavnTekst { get; set; }
        public string EmailTekst { get; set; }
        public string TelefonTekst { get; set; }
        public bool VilKontaktesViaTelefonIndikator { get; set; }
        public bool VilKontaktesViaEmailIndikator { get; set; }
        public string Identifikation { get; set; }
        public BOMAddressPostalType AddressPostal { get; set; }
    }
}
