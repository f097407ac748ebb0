namespace PrivaVia.Product.F2.Common.Party;

/// <summary>
/// Base request for updating any kind of party. DocId selects the party record and Name holds its
/// new title.
/// </summary>
public class UpdatePartyArgs
{
    /// <summary>
    ///     DocId of party to update
    /// </summary>
    public int DocId { get; set; }

    /// <summary>
    ///     Title of party
    /// </summary>
    public string Name { get; set; }
}
