/*
 * Wraps a raw merge value as a display string plus a human-readable type name, loading both once
 * in the constructor. A null value leaves both null. Otherwise the string comes from a virtual
 * conversion that subclasses can replace, using shared numeric format settings.
 */
using PrivaVia.OpenXml.Merge;
using PrivaVia.Utility;
using PrivaVia.Utility.Types;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public abstract class MergeDataValueBase
    {
        public string ValueString { get; set; }
        public string TypeName { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so these formats are ready when
        /// LoadValue calls the virtual conversion.
        /// </summary>
        MergeFieldFormatStrings FormatStrings { get; } =
            new MergeFieldFormatStrings(
                F2GeneralServerAppSettings.IntFormat,
                F2GeneralServerAppSettings.DecimalFormat,
                F2GeneralServerAppSettings.DoubleFormat);

        public MergeDataValueBase(object value) => LoadValue(value);

        void LoadValue(object value)
        {
            if (value == null)
            {
                SetNullValue();
                return;
            }
            
            ValueString = GetValueString(value);
            TypeName = TypeParsingUtility.FromTypeToHumanReadableForm(value.GetType());
        }

        void SetNullValue()
        {
            ValueString = null;
            TypeName = null;
        }

        protected virtual string GetValueString(object value) => DollarFieldReplacer.ConvertMergeValueToString(value, FormatStrings);
    }
}
