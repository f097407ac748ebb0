namespace PrivaVia.Utility
{
    /// <summary>
    /// An e-mail address as a value of its own; the default is the empty address.
    /// </summary>
    public class EMail
    {
        private readonly string address;

        public EMail() : this("") { }

        public EMail(string address) => this.address = address;

        public static bool IsValid(string value, ref string errorMessage) => StringUtility.Utility.IsValidEMail(value, ref errorMessage);

        public override string ToString() => address;

        /// <summary>The part after the last '@' (the whole address when it has none).</summary>
        public string HostName => address.Substring(address.LastIndexOf('@') + 1);
    }
}
