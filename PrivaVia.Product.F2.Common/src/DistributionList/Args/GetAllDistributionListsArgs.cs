/*
 * The public constructor defaults IncludeDeactivatedParties to false; the Obsolete parameterless
 * constructor is meant for serializers only.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
using System;

public class GetAllDistributionListsArgs
{
    public bool IncludeDeactivatedParties { get; set; }

    public GetAllDistributionListsArgs(bool includeDeactivatedParties = false)
    {
        IncludeDeactivatedParties = includeDeactivatedParties;
    }

    [Obsolete("For serialization only")]
    public GetAllDistributionListsArgs()
    {
    }
}
