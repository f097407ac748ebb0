/*
 * Turns one XML-serialized yes/no criterion into a field on the dossier search arguments. Key
 * picks which of the five Bool or five CaseBool fields on args is written, and Value picks whether
 * it becomes true, false or null. The parties list is not read, and the method returns true on
 * every path.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.RelatedSearch
{
    /// <summary>
    /// Sets exactly one of the ten yes/no search fields, chosen by Key.
    /// </summary>
    public class BoolExtensionDataSearchDefinition : ExtensionDataSearchDefinitionBase
    {
        /// <summary>
        /// XmlSerializer reads Key from the attribute named Key. An attribute text that matches no
        /// enum member makes deserialization fail rather than reach AddCondition.
        /// </summary>
        [XmlAttribute("Key")]
        public BoolExtensionDataKeys Key { get; set; }

        [XmlAttribute("Value")]
        public BoolSearchValues Value { get; set; }

        /// <summary>
        /// args is changed in place and only the field named by Key is touched. If several
        /// definitions with the same Key are applied to one args, the last one applied wins.
        /// </summary>
        public override bool AddCondition(F2DossierSearchArguments args, List<EsdhParty> parties)
        {
            // Value maps No to false, Yes to true, and anything else to null (don't care). A Key not listed
            // here sets nothing but still returns true.
            switch (Key)
            {
                case BoolExtensionDataKeys.Bool01:
                    // The cast gives the inner conditional the type bool?, so null can be its
                    // third branch. Example: Key Bool01 with Value Yes fails the No test, passes
                    // the Yes test, and sets args.Bool01 to true.
                    args.Bool01 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null; ;
                    break;
                case BoolExtensionDataKeys.Bool02:
                    args.Bool02 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.Bool03:
                    args.Bool03 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.Bool04:
                    args.Bool04 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.Bool05:
                    args.Bool05 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                // The CaseBool keys write the CaseBool fields, which are separate from the Bool
                // fields with the same number.
                case BoolExtensionDataKeys.CaseBool01:
                    args.CaseBool01 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.CaseBool02:
                    args.CaseBool02 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.CaseBool03:
                    args.CaseBool03 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.CaseBool04:
                    args.CaseBool04 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
                case BoolExtensionDataKeys.CaseBool05:
                    args.CaseBool05 = Value == BoolSearchValues.No
                        ? false
                        : Value == BoolSearchValues.Yes
                            ? true
                            : (bool?)null;
                    break;
            }
            // Because the result is true whether or not a field was set, a caller cannot use it to
            // tell if the condition had any effect.
            return true;
        }
    }
}
