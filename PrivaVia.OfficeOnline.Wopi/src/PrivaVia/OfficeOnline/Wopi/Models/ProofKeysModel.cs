using PrivaVia.OfficeOnline.Wopi.Utility;

namespace PrivaVia.OfficeOnline.Wopi.Models
{
    /// <summary>
    /// Both keys are of type KeyInfo:
    /// value, modulus, exponent
    /// </summary>
    public class ProofKeysModel
    {
        /// <summary>
        /// The current proof key comes first; OldKey keeps the previous one, so requests signed
        /// before a key rotation can still be checked.
        /// </summary>
        public KeyInfo Key { get; set; }
        public KeyInfo OldKey { get; set; }
    }
}
