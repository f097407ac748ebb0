/*
 * Holds one party reference tagged by Kind; subclasses set Kind and the identifying values through
 * protected setters. Each getter returns its stored value only when Kind matches, else null, so
 * values stored under another kind stay hidden but are not cleared.
 */
using PrivaVia.F2.Scripting.Interface;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

public class F2ScriptBasePartyReference : IBasePartyReferenceResult
{
    private int? _PartyNo;
    private int? _OrganizationNo;
    private string? _UserName;
    private string? _OrganizationName;
    private string? _DistributionListName;
    private string? _CPR;
    private string? _CVRP;
    private string? _SecurityGroupName;
    private F2ScriptParty? _Party;

    public ReferenceKind Kind { get; protected set; }

    public int? PartyNo { get => Kind != ReferenceKind.PartyNumber ? null : _PartyNo; protected set => this._PartyNo = value; }
    /// <summary>
    /// The organization number is visible for three kinds, PartyNumber, User and SecurityGroup,
    /// alongside their own identifier.
    /// </summary>
    public int? OrganizationNo { get => Kind != ReferenceKind.PartyNumber && Kind != ReferenceKind.User && Kind != ReferenceKind.SecurityGroup ? null : _OrganizationNo; protected set => this._OrganizationNo = value; }
    public string? UserName { get => Kind != ReferenceKind.User ? null : _UserName; protected set => this._UserName = value; }
    public string? OrganizationName { get => Kind != ReferenceKind.Organization ? null : _OrganizationName; protected set => this._OrganizationName = value; }
    public string? DistributionListName { get => Kind != ReferenceKind.DistributionList ? null : _DistributionListName; protected set => this._DistributionListName = value; }
    public string? CPR { get => Kind != ReferenceKind.CPR ? null : _CPR; protected set => this._CPR = value; }
    /// <summary>
    /// CVRP is gated on the CPR kind, like CPR.
    /// </summary>
    public string? CVRP { get => Kind != ReferenceKind.CPR ? null : _CVRP; protected set => this._CVRP = value; }
    public string? SecurityGroupName { get => Kind != ReferenceKind.SecurityGroup ? null : _SecurityGroupName; protected set => this._SecurityGroupName = value; }
    public F2ScriptParty? Party { get => Kind != ReferenceKind.Party ? null : _Party; protected set => this._Party = value; }

    /// <summary>
    /// Reads through the Kind-gated Party getter, so when Kind is not Party the null result is
    /// dereferenced and throws NullReferenceException.
    /// </summary>
    object? IBasePartyReferenceResult.EsdhParty { get => Party!.Party; }
}
