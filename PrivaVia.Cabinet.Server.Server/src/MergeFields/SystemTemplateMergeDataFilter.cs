using PrivaVia.Product.F2.Common.MergeFields;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    /// <summary>
    /// Adds PhraseVariantKeys to the whitelist so phrase variant keys reach system templates.
    /// </summary>
    public class SystemTemplateMergeDataFilter : MergeDataFilterBase
    {
        protected override void CreateWhitelistedTypes()
        {
            base.CreateWhitelistedTypes();
            WhitelistedTypes.Add(MergeFieldType.PhraseVariantKeys);
        }
    }
}
