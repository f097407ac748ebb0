/*
 * Describes an autocomplete for a data field, read from XML. Key, Url and Method name the service,
 * each Input feeds a service parameter from a field or an expression, and each Output copies a
 * service parameter back into a field. Check is called with the owning data field and adds one
 * message per problem to args.Errors rather than stopping at the first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// A data field that asks the service at Url for suggestions: the inputs are sent as the
    /// service's parameters and the outputs of the chosen suggestion are written to fields.
    /// </summary>
    public class AutoCompleteDefinition
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Url")]
        public string Url { get; set; }

        [XmlAttribute("Method")]
        public string Method { get; set; }

        [XmlElement("Input")]
        public List<Input> Inputs { get; set; }

        [XmlElement("Output")]
        public List<Output> Outputs { get; set; }

        public JwtAuthorizationDefinition JwtAuthorization { get; set; }

        /// <summary>
        /// Every rule is checked even after an earlier one fails, so a definition missing both Key
        /// and Url yields two messages.
        /// </summary>
        public void Check(CheckLayoutArgs args, BaseFieldDefinition parent)
        {
            var where = $"AutoComplete of DataField '{parent.Name}' ({args.ContextDescription})";
            if (string.IsNullOrEmpty(Key))
                args.Errors.Add($"{where} needs a Key.");
            if (string.IsNullOrEmpty(Url))
                args.Errors.Add($"{where} needs a Url.");
            foreach (var i in Inputs.DefaultEmpty())
            {
                // The comparison is true when both are null or both are set, so exactly one of
                // FieldName and Expression is allowed. An input with both set still has its
                // Expression type-checked below.
                if ((i.FieldName == null) == (i.Expression == null))
                    args.Errors.Add($"An Input of {where} needs either FieldName or Expression.");
                if (i.Expression != null)
                    args.CheckVar(new CheckVarArgs(i.Expression, false, "string", $"Input of {where}", args.RecordScopes, args.Errors));
            }
            foreach (var o in Outputs.DefaultEmpty())
                if (args.InfoFields?.FieldLookup[o.FieldName] == null)
                    args.Errors.Add($"The Output of {where} refers to the unknown field '{o.FieldName}'.");
        }

        public class Input
        {
            [XmlAttribute("FieldName")]
            public string FieldName { get; set; }

            [XmlAttribute("Expression")]
            public string Expression { get; set; }

            [XmlAttribute("ServiceParameter")]
            public string ServiceParameter { get; set; }
        }

        public class Output
        {
            [XmlAttribute("FieldName")]
            public string FieldName { get; set; }

            [XmlAttribute("ServiceParameter")]
            public string ServiceParameter { get; set; }
        }
    }
}
