using System;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    /// <summary>
    /// A plain stand-in: the prompt files come encrypted, and their decryption is not part of this
    /// repository, so reading one always fails (the parser logs the file as not imported). The
    /// parser only runs with an assistant licence, which the licence check never grants here.
    /// </summary>
    public class CAIDecryptionHandler
    {
        private readonly string filePath;

        public CAIDecryptionHandler(string filePath)
        {
            this.filePath = filePath;
        }

        public string Decrypt()
        {
            throw new NotSupportedException($"The prompt file '{filePath}' cannot be decrypted: the prompt files' decryption is not part of this repository.");
        }
    }
}
