/*
 * Pairs a property with a flag that tells whether it is a global property placed inside a record.
 * The fields are public and can be set directly or through the constructor.
 */
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class MergeProperty
    {
        public Property Property;

        public bool IsGlobalPropertyInRecord;

        public MergeProperty()
        {
        }

        public MergeProperty(Property property, bool isGlobalPropertyInRecord)
        {
            this.Property = property;
            this.IsGlobalPropertyInRecord = isGlobalPropertyInRecord;
        }
    }
}
