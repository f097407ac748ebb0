namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Defines if a PartyPropertyDictionary for a specific address only matches some properties when searching just based on e-mail
    /// </summary>
    public enum PartyPropertyMatchCriteria
    {
        /// <summary>
        /// Only Name = x and E-mail = x are sent to ECM
        /// </summary>
        Default,
        /// <summary>
        /// Only e-mail is sent to ECM, to match addresses only based on e-mail
        /// </summary>
        OnlyOnEMail
    }
}
