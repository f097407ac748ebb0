// A small replacement for Macaroons.Net, written from the project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Macaroons
{
    /// <summary>
    /// A bearer token with a location, an identifier, caveats and an HMAC-SHA256 signature chain:
    /// the signature starts as HMAC(key derived from the secret, identifier) and each caveat is
    /// chained in with HMAC(signature, caveat id). Serialized as the version 1 packet format
    /// (four hex digits of packet length, "name value\n"), base64url encoded without padding.
    /// </summary>
    public class Macaroon
    {
        private static readonly byte[] KeyGeneratorKey = Encoding.ASCII.GetBytes("macaroons-key-generator");

        private readonly List<Caveat> _caveats = new List<Caveat>();
        private byte[] _signature;

        public string Location { get; private set; }

        private string Identifier { get; set; }

        public Macaroon(string location, string key, string identifier)
        {
            Location = location;
            Identifier = identifier;
            _signature = Hmac(Hmac(KeyGeneratorKey, Encoding.UTF8.GetBytes(key)), Encoding.UTF8.GetBytes(identifier));
        }

        private Macaroon()
        {
        }

        public void AddFirstPartyCaveat(string predicate)
        {
            var caveat = new Caveat { Id = Encoding.UTF8.GetBytes(predicate) };
            _caveats.Add(caveat);
            _signature = Hmac(_signature, caveat.Id);
        }

        /// <summary>
        /// Returns a copy of the discharge macaroon whose signature is bound to this (the root)
        /// macaroon's signature, so that it is accepted only together with this root.
        /// </summary>
        public Macaroon PrepareForRequest(Macaroon discharge)
        {
            var bound = new Macaroon { Location = discharge.Location, Identifier = discharge.Identifier };
            bound._caveats.AddRange(discharge._caveats);
            var both = new byte[64];
            Buffer.BlockCopy(_signature, 0, both, 0, 32);
            Buffer.BlockCopy(discharge._signature, 0, both, 32, 32);
            // The bound signature here is one HMAC, under an all-zero 32-byte key, of the root and
            // discharge signatures joined together. Macaroons.Net, like other macaroon libraries,
            // binds differently: it takes an HMAC of each signature under that key, joins those
            // two results, and takes an HMAC of the join.
            bound._signature = Hmac(new byte[32], both);
            return bound;
        }

        public string Serialize()
        {
            var buffer = new MemoryStream();
            if (Location != null)
                WritePacket(buffer, "location", Encoding.UTF8.GetBytes(Location));
            WritePacket(buffer, "identifier", Encoding.UTF8.GetBytes(Identifier));
            foreach (var caveat in _caveats)
            {
                WritePacket(buffer, "cid", caveat.Id);
                if (caveat.VerificationId != null)
                    WritePacket(buffer, "vid", caveat.VerificationId);
                if (caveat.Location != null)
                    WritePacket(buffer, "cl", caveat.Location);
            }
            WritePacket(buffer, "signature", _signature);
            return Convert.ToBase64String(buffer.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static Macaroon Deserialize(string serialized)
        {
            if (serialized == null)
                throw new ArgumentNullException(nameof(serialized));
            var base64 = serialized.Trim().Replace('-', '+').Replace('_', '/').TrimEnd('=');
            var data = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));

            var macaroon = new Macaroon();
            var position = 0;
            while (position < data.Length)
            {
                if (data.Length - position < 4)
                    throw new FormatException("Truncated macaroon packet header.");
                var length = Convert.ToInt32(Encoding.ASCII.GetString(data, position, 4), 16);
                if (length < 6 || position + length > data.Length || data[position + length - 1] != (byte)'\n')
                    throw new FormatException("Invalid macaroon packet length.");
                var space = Array.IndexOf(data, (byte)' ', position + 4, length - 4);
                if (space < 0)
                    throw new FormatException("Invalid macaroon packet.");
                var name = Encoding.ASCII.GetString(data, position + 4, space - position - 4);
                var value = new byte[position + length - 1 - (space + 1)];
                Buffer.BlockCopy(data, space + 1, value, 0, value.Length);
                position += length;

                switch (name)
                {
                    case "location": macaroon.Location = Encoding.UTF8.GetString(value); break;
                    case "identifier": macaroon.Identifier = Encoding.UTF8.GetString(value); break;
                    case "cid": macaroon._caveats.Add(new Caveat { Id = value }); break;
                    case "vid": LastCaveat(macaroon, name).VerificationId = value; break;
                    case "cl": LastCaveat(macaroon, name).Location = value; break;
                    case "signature":
                        if (value.Length != 32)
                            throw new FormatException("Invalid macaroon signature length.");
                        macaroon._signature = value;
                        break;
                    default: throw new FormatException("Unknown macaroon packet '" + name + "'.");
                }
            }
            if (macaroon.Identifier == null || macaroon._signature == null)
                throw new FormatException("A macaroon needs an identifier and a signature.");
            return macaroon;
        }

        private static Caveat LastCaveat(Macaroon macaroon, string packetName)
        {
            if (macaroon._caveats.Count == 0)
                throw new FormatException("Macaroon packet '" + packetName + "' comes before any caveat.");
            return macaroon._caveats[macaroon._caveats.Count - 1];
        }

        private static void WritePacket(Stream stream, string name, byte[] value)
        {
            var nameBytes = Encoding.ASCII.GetBytes(name + " ");
            var length = 4 + nameBytes.Length + value.Length + 1;
            if (length > 0xFFFF)
                throw new InvalidOperationException("Macaroon packet '" + name + "' is too long.");
            var header = Encoding.ASCII.GetBytes(length.ToString("x4"));
            stream.Write(header, 0, 4);
            stream.Write(nameBytes, 0, nameBytes.Length);
            stream.Write(value, 0, value.Length);
            stream.WriteByte((byte)'\n');
        }

        private static byte[] Hmac(byte[] key, byte[] data)
        {
            using (var hmac = new HMACSHA256(key))
                return hmac.ComputeHash(data);
        }

        private class Caveat
        {
            public byte[] Id;
            public byte[] VerificationId;
            public byte[] Location;
        }
    }
}
