/*
 * Request types for expanding distribution lists into parties: a single list with filter flags, a
 * batch of such requests, a search inside one list, and a plain DocId form. The single request's
 * public constructor takes the list id. Its Obsolete parameterless constructor exists for
 * serializers, and the batch list starts empty rather than null.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
using System;

[Serializable]
public class ExpandDistributionListArgs
{
    public int DistributionListDocId { get; set; }
    public bool ReturnOnlyUsers { get; set; }
    public bool IncludeTeamMembers { get; set; }
    public bool IncludeExternal { get; set; }
    public int? LimitToAuthority { get; set; }

    [Obsolete("For serialization only")]
    public ExpandDistributionListArgs() { /* serialization only */ }

    public ExpandDistributionListArgs(int distributionListDocId) => DistributionListDocId = distributionListDocId;
}

public class ExpandDistributionListsArgs
{
    public List<ExpandDistributionListArgs> ExpandArgs { get; set; } = new List<ExpandDistributionListArgs>();
}

public class ExpandDistributionListBySearchArgs
{    
    public int DistributionListDocId { get; set; }
    public EsdhPartySearchArguments SearchArguments { get; set; }
}
public class ExpandDistributionListNewArgs
{
    public int DocId { get; set; }
}
