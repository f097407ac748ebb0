/*
 * Holds the management cabinet schema namespace and two small interfaces for items that carry a
 * settable string key or a settable default flag.
 */
namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public static class ManagementCabinetParserConstants
    {
        #region INSTANCE MEMBERS
        public const string CabinetSchemaNamespace = @"http://privavia.com/managementcabinet/cabinet/schema/2014/09/12";
        #endregion
    }

    public interface IHaveKey
    {
        string Key {
            get;
            set;
        }
    }

    public interface IHaveIsDefault
    {
        bool IsDefault {
            get;
            set;
        }
    }
}
