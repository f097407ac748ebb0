using System;

namespace PrivaVia.Windows.LDAP
{
    public class LdapPath
    {
        public string Schema { get; set; }

        public string Host { get; set; }

        public int? Port { get; set; }

        /// <summary>
        /// Host "dc1" with Port 636 gives "dc1:636". Without a port, the bare Host is returned,
        /// which may be null.
        /// </summary>
        public string HostAndPort
        {
            get
            {
                if (Port.HasValue)
                    return String.Format("{0}:{1}", Host, Port.Value);
                else
                    return Host;
            }
        }

        public DistinguishedName? DistinguishedName { get; set; }

        public LdapPath()
        {
        }

        public LdapPath(string schema, string host, int? port, DistinguishedName? dn)
        {
            Schema = schema;
            Host = host;
            Port = port;
            DistinguishedName = dn;
        }

        public LdapPath(LdapPath copyFrom)
        {
            Schema = copyFrom.Schema;
            Host = copyFrom.Host;
            Port = copyFrom.Port;
            DistinguishedName = copyFrom.DistinguishedName == null ? (DistinguishedName?)null : new DistinguishedName(copyFrom.DistinguishedName.Value);
        }

        public static LdapPath Parse(string value)
        {
            int idxSchema = value.IndexOf("://");
            if (idxSchema == -1) throw new FormatException(String.Format("Invalid binding path: \"{0}\"", value));

            string schema = value.Substring(0, idxSchema);
            string rest = value.Substring(idxSchema + 3);
            // The limit of 2 keeps any later slashes inside the DN text.
            string[] hostAndDn = rest.Split(new[] { '/' }, 2);

            string hostAndPort;
            string distinguishedName;
            if (hostAndDn.Length == 2)
            {
                hostAndPort = hostAndDn[0];
                distinguishedName = hostAndDn[1];
            }
            else if (hostAndDn[0].IndexOfAny(new[] { ',', '=' }) != -1)
            {
                hostAndPort = null;
                distinguishedName = !String.IsNullOrWhiteSpace(hostAndDn[0]) ? hostAndDn[0] : null;
            }
            else
            {
                if (hostAndDn[0].Equals("rootDSE", StringComparison.OrdinalIgnoreCase))
                {
                    hostAndPort = null;
                    distinguishedName = "rootDSE";
                }
                else
                {
                    hostAndPort = hostAndDn[0];
                    distinguishedName = null;
                }
            }

            int? port = null;
            DistinguishedName? dn;

            if (hostAndPort != null)
            {
                // Only a numeric suffix after the last colon becomes the port. "dc1:abc" stays
                // whole as the host.
                int idxPort = hostAndPort.LastIndexOf(':');
                int portValue;
                if (idxPort != -1 && int.TryParse(hostAndPort.Substring(idxPort + 1), out portValue))
                {
                    port = portValue;
                    hostAndPort = hostAndPort.Substring(0, idxPort);
                }
            }

            dn = (distinguishedName == null) ? new DistinguishedName?() : Windows.LDAP.DistinguishedName.Parse(distinguishedName);

            return new LdapPath(schema, hostAndPort, port, dn);
        }

        public override string ToString()
        {
            if (HostAndPort != null && DistinguishedName != null)
                return String.Format("{0}://{1}/{2}", Schema, HostAndPort, DistinguishedName);
            else
                return String.Format("{0}://{1}{2}", Schema, HostAndPort, DistinguishedName);

        }
    }
}
