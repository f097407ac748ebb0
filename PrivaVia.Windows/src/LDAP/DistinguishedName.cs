/*
 * Parses distinguished-name strings into an array of RelativeDistinguishedName parts and prints
 * them back joined with commas. Null Parts marks an uninitialized value and an empty array marks
 * rootDSE. Parse drives ParseDN, a lazy state machine that yields one part per name=value pair.
 * ToArray runs it to the end, so format errors surface from Parse itself. Backslash escapes are
 * decoded by the local function ParseHexChar, which shares the loop index i and moves it past what
 * it consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.Utility;

namespace PrivaVia.Windows.LDAP
{
    public struct DistinguishedName
    {
        public RelativeDistinguishedName[] Parts { get; set; }

        public static readonly DistinguishedName RootDSE = new DistinguishedName(new RelativeDistinguishedName[0]);

        /// <summary>
        /// False for default(DistinguishedName), whose Parts is null rather than empty.
        /// </summary>
        public bool IsRootDSE { get { return Parts != null && Parts.Length == 0; } }

        public DistinguishedName(RelativeDistinguishedName[] parts)
        {
            Parts = parts;
        }

        /// <summary>
        /// Gives the copy its own array, so replacing an element in one value does not affect the
        /// other.
        /// </summary>
        public DistinguishedName(DistinguishedName copyFrom)
        {
            if (copyFrom.Parts == null)
            {
                Parts = null;
            }
            else
            {
                Parts = new RelativeDistinguishedName[copyFrom.Parts.Length];
                Array.Copy(copyFrom.Parts, Parts, copyFrom.Parts.Length);
            }
        }

        /// <summary>
        /// "CN=Admins, OU=Groups" yields two parts, (CN, Admins) and (OU, Groups), because
        /// whitespace before a name is skipped. The text "rootDSE" yields no parts.
        /// </summary>
        public static DistinguishedName Parse(string dn)
        {
            return new DistinguishedName(ParseDN(dn).ToArray());
        }

        private static IEnumerable<RelativeDistinguishedName> ParseDN(string dn)
        {
            int i;
            RelativeDistinguishedName rdn;
            int state;
            StringBuilder sbName = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            char? c;
            int valueTrim = 0;

            if (dn == null) throw new ArgumentNullException("dn");

            if (dn.Trim().Equals("rootDSE", StringComparison.OrdinalIgnoreCase))
            {
                yield break;
            }

            // The states are: 0 reads a name, 1 follows whitespace after a name, 2 reads a value,
            // and 3 is inside double quotes. The loop has no end test, so every path out is a
            // yield break or a throw once c becomes null.
            state = 0;
            for (i = 0; ; i++)
            {
                c = (i < dn.Length) ? dn[i] : (char?)null;

                switch (state)
                {
                    case 0:
                        // Empty input or a trailing comma ends here, so "CN=a," yields one part.
                        if (c == null && sbName.Length == 0)
                        {
                            yield break;
                        }

                        // Whitespace after a name moves to state 1. Input that ends inside a name,
                        // such as "CN", reaches state 1 with c null and throws there for the
                        // missing value.
                        if (c == null || Char.IsWhiteSpace(c.Value))
                        {
                            if (sbName.Length > 0)
                                state = 1;
                        }
                        else if (Char.IsWhiteSpace(c.Value))
                        {
                            if (sbName.Length > 0)
                                state = 1;
                        }
                        else if (c == '=')
                        {
                            state = 2;
                        }
                        else
                        {
                            sbName.Append(c.Value);
                        }
                        break;

                    case 1:
                        if ((c == null && sbName.Length > 0) || c == ',')
                        {
                            throw new FormatException(String.Format("Missing value for attribute '{0}' at {1} in \"{2}\"", sbName.ToString(), i, dn));
                        }

                        if (c == null)
                        {
                            yield break;
                        }
                        else if (c == ',')
                        {
                            sbName.Clear();
                            state = 0;
                        }
                        else if (c == '=')
                        {
                            state = 2;
                        }
                        else if (!Char.IsWhiteSpace(c.Value))
                        {
                            throw new FormatException(String.Format("Unexpected '{0}' at {1} in \"{2}\"", c.Value, i, dn));
                        }

                        break;

                    // At a comma or the end of input, the value is cut by valueTrim to drop its
                    // trailing whitespace. For example, "CN=a b  ," yields "a b", while leading
                    // spaces after '=' are kept.
                    case 2:
                        if (c == null || c == ',')
                        {
                            rdn = new RelativeDistinguishedName(sbName.ToString(), sbValue.ToString(0, sbValue.Length - valueTrim));
                            yield return rdn;
                        }

                        if (c == null)
                        {
                            yield break;
                        }

                        // Only literal whitespace counts toward the trim. A backslash or quote
                        // resets it, so escaped or quoted trailing spaces survive.
                        if (Char.IsWhiteSpace(c.Value))
                            valueTrim++;
                        else
                            valueTrim = 0;

                        if (c == ',')
                        {
                            sbName.Clear();
                            sbValue.Clear();
                            state = 0;
                        }
                        else if (c == '\\')
                        {
                            sbValue.Append(ParseHexChar());
                        }
                        else if (c == '"')
                        {
                            state = 3;
                        }
                        else if (c == '+')
                        {
                            throw new NotSupportedException("Multivalued RDNs are not supported.");
                        }
                        else
                        {
                            sbValue.Append(c);
                        }
                        break;
                    // Inside quotes, commas and plus signs are ordinary text and only backslash
                    // escapes are decoded. The quote marks themselves are not stored, and end of
                    // input here throws.
                    case 3:
                        if (c == null)
                        {
                            throw new FormatException(String.Format("Unexpected end of string at {0} in \"{1}\"", i, dn));
                        }
                        else if (c == '\\')
                        {
                            sbValue.Append(ParseHexChar());
                        }
                        else if (c == '"')
                        {
                            state = 2;
                        }
                        else
                        {
                            sbValue.Append(c);
                        }
                        break;
                }
            }

            // When the next character is not a hex digit, as in "\,", it is returned literally.
            // Otherwise a second hex digit is required and forms a byte. "\41" gives "A", and a
            // lone byte below 0xC0 or without continuations becomes the char with that code.
            string ParseHexChar()
            {
                char ch;
                byte? h1;

                i++;
                if (i >= dn.Length)
                    throw new FormatException(String.Format("Unexpected end of string at {0} in \"{1}\"", i, dn));

                ch = dn[i];
                h1 = HexUtility.TryHexToByte(ch);

                if (h1 != null)
                {
                    byte h2;
                    i++;
                    if (i >= dn.Length)
                        throw new FormatException(String.Format("Unexpected end of string at {0} in \"{1}\"", i, dn));

                    h2 = HexUtility.TryHexToByte(dn[i]) ?? throw new FormatException(String.Format("Unexpected '{0}' at {1} in \"{2}\"", dn[i], i, dn));

                    int cValue = (h1.Value << 4) | h2;
                    // A byte from 0xC0 up is read as a UTF-8 lead byte needing 1, 2 or 3
                    // continuation bytes. "\C3\A9" collects C3 and A9 and decodes to "é".
                    int needed = cValue >= 0xF0 ? 3 : cValue >= 0xE0 ? 2 : cValue >= 0xC0 ? 1 : 0;
                    List<byte> bytes = new List<byte> { (byte)cValue };
                    // A following escape is taken only if its byte lies between 0x80 and 0xBF. i
                    // += 3 leaves i on its last hex digit, so the main loop's i++ continues after
                    // it.
                    while (bytes.Count <= needed && i + 3 < dn.Length && dn[i + 1] == '\\'
                        && HexUtility.TryHexToByte(dn[i + 2]) is byte n1 && n1 >= 0x8 && n1 <= 0xB
                        && HexUtility.TryHexToByte(dn[i + 3]) is byte n2)
                    {
                        bytes.Add((byte)((n1 << 4) | n2));
                        i += 3;
                    }
                    if (bytes.Count == 1)
                        return ((char)cValue).ToString();
                    return Encoding.UTF8.GetString(bytes.ToArray());
                }
                else
                {
                    return ch.ToString();
                }
            }
        }

        /// <summary>
        /// Parts are joined with commas and no spaces, so spacing in the parsed text is not
        /// reproduced.
        /// </summary>
        public override string ToString()
        {
            if (Parts == null)
                return "<uninitialized>";
            else if (Parts.Length == 0)
                return "rootDSE";
            else
                return String.Join(",", Parts.Select(rdn => rdn.ToString()));
        }
    }
}
