/*
 * Holds the XML namespace that the PartyDialogs root element of a config file must use.
 */
namespace PrivaVia.Cabinet.Server.Server.PartyProperties.Parsing
{
    public class PartyDialogsParserConstants
    {
        public const string MappingSchemaNamespace = "http://schemas.example/F2Service/PartyDialogs/schema/2021/02/16";
    }

}
