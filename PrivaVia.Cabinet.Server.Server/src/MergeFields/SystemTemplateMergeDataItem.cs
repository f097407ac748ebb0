/*
 * System-template merge item whose merge code is the raw key, with values rendered through
 * SystemTemplateMergeDataValue.
 */
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Utility.Types;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public class SystemTemplateMergeDataItem : MergeDataItemBase
    {
        public SystemTemplateMergeDataItem(string key, string path, object value)
            : base(key, path, value)
        {
        }
        public override string MergeCode => Key;
        protected override MergeDataValueBase GetMergeDataValue(object value) => new SystemTemplateMergeDataValue(value);
    }
}
