/*
 * Base for every check. Each check turns a property and its pages into attribute text for the
 * generated model class.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public abstract class Validation
    {
        public abstract string CreateMvcAttributes(Property property, List<PageInfo> pages);
    }
}
