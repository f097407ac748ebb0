/*
 * Carries a security token as a mutable key and value string pair.
 */
namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMSecurityToken
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Leaves Key and Value null until they are set.
        /// </summary>
        public BOMSecurityToken()
        {

        }

        public BOMSecurityToken(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
