/*
 * Pairs a key type tag with the raw key object. On disposal it disposes that object only when it
 * is disposable, such as an RSA or ECDsa instance, so byte-array secrets are left alone.
 */
using System;

namespace PrivaVia.Security
{
    public class CryptoKey: ICryptoKey, IDisposable
    {
        public CryptoKeyType Type { get; private set; }

        public object Key { get; private set; }

        public CryptoKey(CryptoKeyType type, object key)
        {
            Type = type;
            Key = key;
        }

        public void Dispose()
        {
            if (Key is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
