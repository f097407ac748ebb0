namespace PrivaVia.Product.F2.Common.Party;

/// <summary>
/// Update request for an external party. The properties mirror the fields that the external-party
/// tabs show, and they are passed together with the DocId and Name inherited from the base class.
/// </summary>
public class UpdateExternalPartyArgs : UpdatePartyArgs
{
    /// <summary>
    ///     Tweede linje i postadresse
    /// </summary>
    public string Address1 { get; set; }

    /// <summary>
    ///     Tredje linje i postadresse
    /// </summary>
    public string Address2 { get; set; }

    /// <summary>
    ///     Postnr by
    /// </summary>
    public string City { get; set; }

    /// <summary>
    ///     Kontaktperson på telefonen
    /// </summary>
    public string ContactPerson { get; set; }

    /// <summary>
    ///     2-Tegns ISO-Landekode
    /// </summary>
    public string CountryCode { get; set; }

    /// <summary>
    ///     Cvr / Cpr nr
    /// </summary>
    public string CVRCPR { get; set; }

    /// <summary>
    ///     Cvr p-nummer
    /// </summary>
    public string CVR_P { get; set; }

    /// <summary>
    ///     EmailAdresse
    /// </summary>
    public string EMail { get; set; }

    /// <summary>
    ///     Interne sagsnr
    /// </summary>
    public string LocalNumber { get; set; }

    /// <summary>
    ///     Mobil-nummer
    /// </summary>
    public string MobilePhone { get; set; }

    /// <summary>
    ///     Telefon
    /// </summary>
    public string Phone { get; set; }

    /// <summary>
    ///     Porto gruppe
    /// </summary>
    public string PostageGroup { get; set; }

    /// <summary>
    ///     Postnummer
    /// </summary>
    public string PostalCode { get; set; }

    /// <summary>
    ///     Beskyttet Adresse
    /// </summary>
    public bool ProtectedAddress { get; set; }

    /// <summary>
    ///     Ekstern nøgle (synkroniseringsnøgle)
    /// </summary>
    public string SynchronizationKey { get; set; }

    /// <summary>
    ///     Fax nr
    /// </summary>
    public string Telefax { get; set; }

    /// <summary>
    ///     URL-Adresse
    /// </summary>
    public string Web { get; set; }
}
