namespace PrivaVia.Product.F2.Common.NgDP
{
    /// <summary>
    /// Request to look up whether a person or company is registered for digital mail.
    /// </summary>
    public class GetRegistrationStatusArgs
    {
        /// <summary>
        /// Identifies the sending unit on whose behalf the registration is looked up.
        /// </summary>
        public int SenderUnitDocId { get; set; }

        // Logins are also CPR numbers in the F1 database, so this property works for both staff and special users.
        public string CVRCPR { get; set; }

        [System.Obsolete("For serialization only")]
        public GetRegistrationStatusArgs()
        {
            // Needed for serialization! Do not use...
        }

        /// <summary>
        /// Both values are stored as given; no check of the number format happens here.
        /// </summary>
        public GetRegistrationStatusArgs(int senderUnitDocId, string cVRCPR)
        {
            SenderUnitDocId = senderUnitDocId;
            CVRCPR = cVRCPR;
        }
    }
}
