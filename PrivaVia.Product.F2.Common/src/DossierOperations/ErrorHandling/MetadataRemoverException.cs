/*
 * A metadata-remover failure that can report which ExternalReceiverTypes value was involved, kept
 * in Data under the property's own name.
 */
using System;
using System.Runtime.Serialization;

using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
    [Serializable]
    public class MetadataRemoverException : UIApplicationException
    {
        protected static LocalizeFormatDelegate @_;

        public ExternalReceiverTypes? ExternalReceiverType
        {
            get => GetNullableEnumFromData<ExternalReceiverTypes>(nameof(ExternalReceiverType));
            // Stores the enum value itself; the getter reads it back through its text form, so a
            // matching name string placed under this key also works.
            set => Data[nameof(ExternalReceiverType)] = value;
        }

        static MetadataRemoverException() => @_ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public MetadataRemoverException() : base(@_("A metadata remover error occured")) { }
        public MetadataRemoverException(string message) : base(message) { }
        public MetadataRemoverException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private Nullable<TEnum> GetNullableEnumFromData<TEnum>(string key) where TEnum : struct, Enum
        {
            // Any stored object is turned into text and parsed; a missing key, a null value, or
            // text that Enum.TryParse rejects yields null rather than an exception.
            var s = Data[key]?.ToString();

            if (s == null)
                return null;

            if (Enum.TryParse<TEnum>(s, out var value))
            {
                return value;
            }

            return null;
        }
    }
}
