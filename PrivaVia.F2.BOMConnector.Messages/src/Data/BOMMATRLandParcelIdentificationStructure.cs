/*
 * Land-parcel identification: cadastral district name and identifier, land parcel identifier and
 * common property unit identifier, all held as strings.
 */
namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMMATRLandParcelIdentificationStructure
    {
        public string CadastralDistrictName { get; set; }
        public string CadastralDistrictIdentifier { get; set; }
        public string LandParcelIdentifier { get; set; }
        public string CommonPropertyUnitIdentifier { get; set; }  
    }
}
