/*
 * Maps one row of a party CSV import to properties through CsvHelper attributes. Every column
 * except SynchronizationKey and Name is marked optional, and several columns also accept a second
 * header name.
 */
using CsvHelper.Configuration.Attributes;

namespace PrivaVia.Cabinet.Server.Server.Party.CSVImport;

internal class CSVPartyRecord {
    /// <summary>
    /// A header of either "SynchronizationKey" or "ExternalId" fills this property. It is not
    /// marked optional, so one of the two headers must be present.
    /// </summary>
    [Name("SynchronizationKey", "ExternalId")]
    public string SynchronizationKey { get; set; }
    public string Name { get; set; }
    [Optional]
    [Name("ParentSynchronizationKey", "ParentExternalId")]
    public string ParentSynchronizationKey { get; set; }
    [Optional]
    public string Email { get; set; }
    [Optional]
    public string CVRCPR { get; set; }
    [Optional]
    public string Address1 { get; set; }
    [Optional]
    public string Address2 { get; set; }
    [Optional]
    public string PostalCode { get; set; }
    [Optional]
    public string City { get; set; }
    [Optional]
    public string CountryCode { get; set; }
    [Optional]
    public string ContactPerson { get; set; }
    [Optional]
    public string Phone { get; set; }
    [Optional]
    [Name("LocalNumber", "PhoneLocal")]
    public string LocalNumber { get; set; }
    [Optional]
    public string MobilePhone { get; set; }
    [Optional]
    [Name("Telefax", "Fax")]
    public string Telefax { get; set; }
    [Optional]
    public string Web { get; set; }
    [Optional]
    public string CompanyName { get; set; }
    [Optional]
    public string PostageGroup { get; set; }
    [Optional]
    [Name("CVR_P", "CVRP")]
    public string CVR_P { get; set; }
    /// <summary>
    /// Nullable, so a file without an Active column leaves it null. The lists set which strings are
    /// read as true and which as false.
    /// </summary>
    [Optional]
    [BooleanTrueValues("true", "yes", "1")]
    [BooleanFalseValues("false", "no", "0")]
    public bool? Active { get; set; }
}
