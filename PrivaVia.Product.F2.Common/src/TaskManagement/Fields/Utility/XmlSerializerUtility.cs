/*
 * Sets up XML serialization so that layout content can hold polymorphic child elements.
 * RegisterLayoutElementsForXmlParsing maps twelve element names to layout definition types and
 * applies that mapping to the Content member of layouts, panels, cells and stack panels.
 * GetOrInstantiateXmlSerializer builds these overrides only when XmlSerializerSingleton has no
 * serializer for the requested type yet, then asks the singleton for one.
 */
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility
{
    public static class XmlSerializerUtility
    {
        public static void RegisterLayoutElementsForXmlParsing(XmlAttributeOverrides attrOverrides)
        {
            // A single XmlAttributes instance is shared by all four overrides, so every
            // container's Content accepts the same element names.
            XmlAttributes attrs = new System.Xml.Serialization.XmlAttributes();

            // Each entry ties an XML element name to the type deserialized for it; for example, a
            // Grid child element becomes a GridDefinition.
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "Grid", Type = typeof(GridDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "StackPanel", Type = typeof(StackPanelDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "Panel", Type = typeof(PanelDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "DataFieldList", Type = typeof(DataFieldListDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "AutoDataFieldList", Type = typeof(AutoDataFieldListDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "DataField", Type = typeof(DataFieldDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "DisplayField", Type = typeof(DisplayFieldDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "ListField", Type = typeof(ListFieldDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "Text", Type = typeof(TextDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "TaskLink", Type = typeof(TaskLinkDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "Image", Type = typeof(ImageDefinition) });
            attrs.XmlElements.Add(new XmlElementAttribute { ElementName = "ActionRef", Type = typeof(ActionReferenceDefinition) });
            // Overrides are keyed by the declaring type and the member name "Content", so each of
            // the four container types gets the full element mapping.
            attrOverrides.Add(typeof(LayoutDefinition), "Content", attrs);
            attrOverrides.Add(typeof(PanelDefinition), "Content", attrs);
            attrOverrides.Add(typeof(CellDefinition), "Content", attrs);
            attrOverrides.Add(typeof(StackPanelDefinition), "Content", attrs);
        }

        /// <summary>
        /// A generic entry point, so callers name the root type, as in
        /// GetOrInstantiateXmlSerializer&lt;LayoutDefinition&gt;().
        /// </summary>
        public static XmlSerializer GetOrInstantiateXmlSerializer<T>()
        {
            var type = typeof(T);
            XmlAttributeOverrides attributeOverrides=null;
            // When the singleton already holds a serializer for the type, null is passed and no
            // overrides are built.
            if (!XmlSerializerSingleton.HasXmlSerializer(type))
            {
                attributeOverrides = new XmlAttributeOverrides();
                RegisterLayoutElementsForXmlParsing(attributeOverrides);
            }
            return XmlSerializerSingleton.GetOrInstantiateXmlSerializer(type, attributeOverrides);
        }
    }
}
