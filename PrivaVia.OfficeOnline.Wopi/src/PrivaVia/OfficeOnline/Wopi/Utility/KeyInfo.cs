namespace PrivaVia.OfficeOnline.Wopi.Utility
{
    /// <summary>
    /// One proof key of the discovery document: the key blob, and its RSA modulus and exponent,
    /// each as the document gives them (Base64).
    /// </summary>
    public class KeyInfo
    {
        public KeyInfo(string value, string modulus, string exponent)
        {
            Value = value;
            Modulus = modulus;
            Exponent = exponent;
        }

        public string Value { get; }
        public string Modulus { get; }
        public string Exponent { get; }
    }
}
