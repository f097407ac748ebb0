/*
 * Arguments for fetching one list by DocId, with IncludeDeactivatedParties defaulting to false.
 * The Obsolete parameterless constructor exists so serializers can create the type.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;

using System;

public class GetDistributionListArgsNew
{
    public int DocId { get; set; }
    public bool IncludeDeactivatedParties { get; set; }

    public GetDistributionListArgsNew(int docId, bool includeDeactivatedParties = false)
    {
        DocId = docId;
        IncludeDeactivatedParties = includeDeactivatedParties;
    }

    [Obsolete("For serialization only")]
    public GetDistributionListArgsNew()
    {

    }
}
