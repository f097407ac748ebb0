namespace PrivaVia.Product.F2.Common.Party;
#nullable enable
/// <summary>
/// Request that replaces the personal number linked to a party. PersonalNumber may be null, and
/// DocId selects the party whose relations are synchronized.
/// </summary>
public class UpdatePartyRelationsArgs
{
    /// <summary>
    ///     New list of personal number
    /// </summary>
    public string? PersonalNumber { get; set; }

    /// <summary>
    ///     DocId of the party to synchronize
    /// </summary>
    public int DocId { get; set; }
}
#nullable restore
