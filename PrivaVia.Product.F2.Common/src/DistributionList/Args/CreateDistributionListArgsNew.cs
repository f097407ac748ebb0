/*
 * Create arguments: the shared base fields plus an optional affirmation string.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class CreateDistributionListArgsNew : DistributionListBaseArgsNew
{
    public string? AffirmationString { get; set; }
}
