/*
 * Request body with name and value pairs for updating extension data fields; its nested Field
 * holds both as strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    public class UpdateExtensionDataFieldsArgs
    {
        public List<Field> Fields { get; set; }

        public class Field
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
    }
}
