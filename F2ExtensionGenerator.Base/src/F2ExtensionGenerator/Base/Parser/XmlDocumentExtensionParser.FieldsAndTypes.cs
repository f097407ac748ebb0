/*
 * Turns parts of an extension's XML into specification objects: layout fields (data, display and
 * list-display fields and buttons), default layouts for when none is written, and the Enumeration,
 * Set, Record and List type declarations. Each field's Name is resolved against the extension's
 * identifier scope, and the field's read-only, emphasis and record-visibility rules become action
 * objects attached to the matching property, variable or list property. Default layouts build
 * nested Grid/Row/Cell trees straight from the property list. Types are read in a fixed order of
 * passes, so later kinds can look up names declared by earlier ones.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using F2ExtensionGenerator.Base.Specification;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using EnumerationType = F2ExtensionGenerator.Base.Specification.Types.EnumerationType;
using SetType = F2ExtensionGenerator.Base.Specification.Types.SetType;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

namespace F2ExtensionGenerator.Base.Parser {
  public partial class XmlDocumentExtensionParser : ExtensionParser, IExtensionParser {
    /// <summary>
    /// Builds a DataField for one property or variable. A parentProperty that is a ListProperty
    /// means the field sits inside a ListField's record layout (a type template). Any other
    /// parentProperty, including null, is treated as a top-level field. The returned field carries
    /// the actions this method registers on the identifier.
    /// </summary>
    private DataField ParseDataField(XmlElement dataFieldElement, SubmissionExtension ext, Property parentProperty = null, string parentReadOnlyExpr = null) {
      string id = Guid.NewGuid().ToString();
      string name = this.GetRequiredAttributeValue(dataFieldElement, "Name");
      string readOnly = this.GetOptionalAttributeValue(dataFieldElement, "ReadOnly");
      string orientation = this.GetOptionalAttributeValue(dataFieldElement, "Orientation");

      ListProperty listParentProperty = parentProperty as ListProperty;
      bool isInTypeTemplate = listParentProperty != null;
      // Outside a template every field is global. Inside one, a name that is neither a property
      // nor a variable of the list's record type is treated as a global model property shown
      // within the record.
      bool isGlobalProperty = !isInTypeTemplate || (!listParentProperty.MyRecordType.IsProperty(name) && !listParentProperty.MyRecordType.IsVariable(name));

      // Precedence: a global property inside a template is forced to "true". Otherwise the field's
      // own ReadOnly attribute is used, then the inherited parentReadOnlyExpr, then "false".
      // Example: an unset ReadOnly with parent expression "x > 1" yields "x > 1".
      string readOnlyExpr = isInTypeTemplate && isGlobalProperty ? "true" : !String.IsNullOrEmpty(readOnly) ? readOnly : parentReadOnlyExpr != null ? parentReadOnlyExpr : "false";
      
      Expr conv = ExpressionParser.ParseAndConvert(readOnlyExpr, SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings);
      // A null result means the expression is not a constant and must be evaluated at run time.
      bool? isConstantValue = conv.GetConstantValueForPredicate();

      // Only an expression that is constantly false skips the read-only action. Constant true and
      // any non-constant expression both produce one.
      bool evaluateReadOnly = isConstantValue != false;
      bool isPredefinedProperty = false;

      if (ext.IdentifierScope.IsProperty(name))
      {
        // Properties with a List type must be shown through ListField, so a DataField for one is
        // reported.
        Property property = (Property)ext.IdentifierScope.GetProperty(name);
        if (property is ListProperty)
          ErrorHandler.handleError("Attempted to define DataField for property with a List type: '" + name + "'. List type properties can only be used for the ListField element.)");

        // Global properties inside a record template are already forced read-only above, so an
        // explicit ReadOnly attribute on them is reported as an error.
        if (isInTypeTemplate && isGlobalProperty && !String.IsNullOrEmpty(readOnly))
          ErrorHandler.handleError(String.Format("The DataField for the global property '{0}' with type '{1}' in ListField '{2}' cannot have readonly expression (global properties inside records are always readonly).", name, property.Type, listParentProperty.Name));

        // Predefined properties are always read-only, whatever expression was chosen earlier.
        if (property.IsPredefinedProperty)
        {
          isPredefinedProperty = true;
          readOnlyExpr = "true";
          evaluateReadOnly = true;
        }
      }
      else if (ext.IdentifierScope.IsVariable(name))
      {
        // Document and Record variables cannot be edited through a single DataField and are
        // reported.
        if (ext.IdentifierScope.GetVariable(name).Type.BaseType == ExpressionType.TypeId.Document || ext.IdentifierScope.GetVariable(name).Type.BaseType == ExpressionType.TypeId.Record)
          ErrorHandler.handleError(String.Format("Cannot use variable '{0}'{1} of type '{2}' in a DataField.", name, isInTypeTemplate ? " in ListField '" + listParentProperty.Name : "", ext.IdentifierScope.GetVariable(name).Type.BaseType));

        // Variables are always shown read-only.
        readOnlyExpr = "true";
        evaluateReadOnly = true;
      }
      else
        ErrorHandler.handleError("Attempted to define DataField for unknown property or variable: '" + name + "'" + (isInTypeTemplate ? " in layout for ListField '" + listParentProperty.Name + "'" : "") + ".");
      
      // The list name is passed to actions for every field inside a template. The record name is
      // passed only for record members, so global fields in a template get a parent name but no
      // record name.
      string actionParentName = isInTypeTemplate
        ? listParentProperty.Name
        : null;

      string actionRecordName = (isInTypeTemplate && !isGlobalProperty)
        ? listParentProperty.MyRecordType.Name
        : null;

      SetReadOnlyAction readOnlyAction = null;

      // Registers the action on the property or variable and keeps a reference to it on the
      // DataField.
      if (evaluateReadOnly)
        readOnlyAction = CreateReadOnlyAction(ext, name, readOnlyExpr, actionParentName, actionRecordName);

      // --- EMPHASIZED ---
      XmlElement emphasizedElement = dataFieldElement.SelectSingleNode("x:Emphasized",this.NSMgr) as XmlElement;
      if (emphasizedElement != null)
      {
        // The emphasis action is tied to this field's freshly generated id, so two DataFields for
        // the same name get separate emphasis actions.
        this.CreateEmphasizedAction(emphasizedElement, ext, name, id, actionParentName, actionRecordName);
      }

      // --- WEBACTION ---
      XmlElement webActionElement = dataFieldElement.SelectSingleNode("x:WebAction", this.NSMgr) as XmlElement;
      // WebAction, AutoComplete and DropDownList are optional child elements, and each is parsed
      // only when present, with the list context passed on.
      WebAction webAction = webActionElement != null ? ParseWebAction(webActionElement, parentProperty) : null;

      // --- AUTOCOMPLETE ---
      XmlElement autocompleteElement = dataFieldElement.SelectSingleNode("x:AutoComplete", this.NSMgr) as XmlElement;
      AutoComplete autoComplete = autocompleteElement != null ? ParseAutoComplete(autocompleteElement, name, parentProperty) : null;

      // --- DROPDOWNLIST ---
      XmlElement dropDownListElement = dataFieldElement.SelectSingleNode("x:DropDownList", this.NSMgr) as XmlElement;
      DropDownList dropDownList = dropDownListElement != null ? ParseDropDownList(dropDownListElement, name, ext, parentProperty) : null;

      // AutoComplete and DropDownList on the same DataField are reported as an error.
      if (autoComplete != null && dropDownList != null)
        ErrorHandler.handleError("Attempted to define DataField for '" + name + "' with both a AutoComplete and DropDownList" + (isInTypeTemplate ? " in layout for ListField '" + listParentProperty.Name + "'" : "") + ". Both extensions cannot be used on the same DataField.");

      string cssClass = this.GetOptionalAttributeValue(dataFieldElement, "CssClass");
      string placeholder = this.GetOptionalAttributeValue(dataFieldElement, "Placeholder");
      // Example: a record member in list "Items" gets "Model.Items__TypeTemplate__". This matches
      // the path built for default record layouts below.
      string recordTypePath = isInTypeTemplate && !isGlobalProperty ? "Model." + listParentProperty.Name + "__TypeTemplate__" : null;

      string onLoad = this.GetOptionalAttributeValue(dataFieldElement, "OnLoad");

      // Global fields are bound under the "Model" prefix. Record members get a null prefix and are
      // located through RecordTypePath instead.
      return new DataField(isGlobalProperty ? "Model" : null) {
        Name = name,
        Id = id,
        WebAction = webAction,
        AutoComplete = autoComplete,
        DropDownList = dropDownList,
        CssClass = cssClass,
        Placeholder = placeholder,
        RecordTypePath = recordTypePath,
        IsGlobalProperty = isGlobalProperty,
        IsPredefinedProperty = isPredefinedProperty,
        ParentProperty = listParentProperty,
        EvaluateReadOnly = evaluateReadOnly,
        OnLoad = onLoad,
        Orientation = orientation,
        ReadOnlyAction = readOnlyAction
      };
    }

    /// <summary>
    /// Creates a SetReadOnlyAction and appends it to the identifier's action list. The name is
    /// tried as a property first and then as a variable, matching the checks in ParseDataField.
    /// </summary>
    private SetReadOnlyAction CreateReadOnlyAction(IExtensionIdentifierInfo ext, string name, string readOnlyExpr, string parentName, string recordName)
    {
      SetReadOnlyAction action = new SetReadOnlyAction(ext, name, readOnlyExpr, parentName, recordName);

      IActionItem actionItem = ext.IdentifierScope.IsProperty(name) ? ext.IdentifierScope.GetProperty(name) as IActionItem : ext.IdentifierScope.GetVariable(name) as IActionItem;
      actionItem.AddAction(action);

      return action;
    }

    /// <summary>
    /// Builds a SetEmphasizedAction from the Emphasized element's Condition and optional Color
    /// children, each read through GetInnerTextOrAttribute with "Expr". The color stays null when
    /// no Color element exists. The action is added to whatever identifier the name resolves to,
    /// and the method always returns true.
    /// </summary>
    private bool CreateEmphasizedAction(XmlElement emphasizedElement, IExtensionIdentifierInfo ext, string propertyName, string guid, string parentName, string recordName)
    {
      XmlElement conditionElement = emphasizedElement.SelectSingleNode("x:Condition", this.NSMgr) as XmlElement;
      string conditionValue = this.GetInnerTextOrAttribute(conditionElement, "Expr", propertyName, false);
      string colorValue = null;
      XmlElement colorElement = emphasizedElement.SelectSingleNode("x:Color", this.NSMgr) as XmlElement;
      if(colorElement != null) colorValue = this.GetInnerTextOrAttribute(colorElement, "Expr", propertyName, false);

      SetEmphasizedAction action = new SetEmphasizedAction(ext, propertyName, conditionValue, colorValue, guid, parentName, recordName);

      // GetIdentifier is not limited to properties, so variables can be emphasized too.
      IActionItem actionItem = ext.IdentifierScope.GetIdentifier(propertyName) as IActionItem;
      actionItem.AddAction(action);

      return true;
    }

    /// <summary>
    /// Parses a DisplayField, which is allowed only at top level and only for a non-list property.
    /// Its binding prefix is always "Model".
    /// </summary>
    private DisplayField ParseDisplayField(XmlElement displayFieldElement, IExtensionIdentifierInfo ext, Property parentProperty = null) {
      string name = this.GetRequiredAttributeValue(displayFieldElement, "Name");
      
      if (!ext.IdentifierScope.IsProperty(name))
        ErrorHandler.handleError("Attempted to define DisplayField for unknown property: '" + name + "'.");

      if (parentProperty != null)
        ErrorHandler.handleError("Attempted to define DisplayField for '" + name + "' inside ListField layout for '" + parentProperty.Name + "'. A ListField layout cannot contain a DisplayField.");

      string cssClass = this.GetOptionalAttributeValue(displayFieldElement, "CssClass");
      string title = this.GetOptionalAttributeValue(displayFieldElement, "Title");

      if (ext.IdentifierScope.GetProperty(name) is ListProperty)
        ErrorHandler.handleError("Attempted to define DisplayField for list type property '" + name + "'. Use DisplayListField for list type properties, and DisplayField for all other property types.");

      return new DisplayField("Model") {
        Name = name,
        CssClass = cssClass,
        Title = title
      };
    }

    /// <summary>
    /// Parses a DisplayListField for a list-type property. It takes its columns either from inline
    /// DisplayField children or, when the element has no child nodes, from every property of the
    /// list's record type.
    /// </summary>
    private DisplayListField ParseDisplayListField(XmlElement displayListFieldElement, IExtensionIdentifierInfo ext, Property parentProperty = null) {
      string name = this.GetRequiredAttributeValue(displayListFieldElement, "Name");
      
      if (!ext.IdentifierScope.IsProperty(name))
        ErrorHandler.handleError("Attempted to define DisplayListField for unknown property: '" + name + "'.");

      ListProperty listProperty = ext.IdentifierScope.GetProperty(name) as ListProperty;
      if (listProperty == null)
        ErrorHandler.handleError("Attempted to define DisplayListField for property '" + name + "', which is not a list type property. For other property types, use DisplayField");
      if (parentProperty != null)
        ErrorHandler.handleError("Attempted to define DisplayListField for '" + name + "' inside ListField layout for '" + parentProperty.Name + "'. A ListField layout cannot contain a DisplayListField.");

      string cssClass = this.GetOptionalAttributeValue(displayListFieldElement, "CssClass");
      string title = this.GetOptionalAttributeValue(displayListFieldElement, "Title");
      // The literal "$Counter$" is the default record title when RecordTitle is absent. Default
      // ListFields built below use the same literal.
      string recordTitle = this.GetOptionalAttributeValue(displayListFieldElement, "RecordTitle") ?? "$Counter$";

      SetRecordVisibleAction setVisibleAction = null;
      string visibleExpr = this.GetOptionalAttributeValue(displayListFieldElement, "RecordVisible");
      // RecordVisible is type-checked as a boolean within the list's record context before its
      // action is stored on the list property itself.
      if (visibleExpr != null)
      {
        ExtensionValidator.VerifyExpressionType(ExpressionType.BoolType, visibleExpr, ext, "The expression for 'RecordVisible' in the DisplayListField for '" + name + "'", listProperty);
        setVisibleAction = new SetRecordVisibleAction(ext, name, visibleExpr, listProperty.MyRecordType.Name);
        listProperty.Actions.Add(setVisibleAction);
      }

      List<DisplayField> displayFields = new List<DisplayField>();

      // Show inlined DisplayField elements if they are defined...
      if (displayListFieldElement.HasChildNodes) {
        ForeachElementInXPath(displayListFieldElement, "x:DisplayField", delegate (XmlElement displayField) {
          string dfName = this.GetRequiredAttributeValue(displayField, "Name");
          // A column name is looked up first among the record type's own properties, then among
          // the extension's global properties.
          Property recTypeProp = listProperty.MyRecordType.Properties.Cast<Property>().FirstOrDefault(p => p.Name == dfName);
          if (recTypeProp == null)
            recTypeProp = (Property)ext.IdentifierScope.GetProperty(dfName);

          if (recTypeProp == null)
            ErrorHandler.handleError("Attempted to defined DisplayField for unknown property '" + dfName + "' in DisplayListField for '" + name + "'.");


          // A column without its own Title inherits the Title of the property it resolved to.
          string dfTitle = GetOptionalAttributeValue(displayField, "Title") ?? recTypeProp.Title;
          string dfCssClass = GetOptionalAttributeValue(displayField, "CssClass");

          displayFields.Add(new DisplayField("") { Name = dfName, Title = dfTitle, CssClass = dfCssClass });
        });
      }
      // ...otherwise infer them from the record definition.
      else {
        // Every record property becomes a column here, including predefined ones, which the
        // default layouts below leave out.
        displayFields = listProperty.MyRecordType.Properties.Cast<Property>().Select(p => new DisplayField("") { Name = p.Name }).ToList();
      }

      return new DisplayListField("Model") {
        Name = name,
        ParentProperty = listProperty,
        CssClass = cssClass,
        Title = title,
        RecordTitle = recordTitle,
        DisplayFields = displayFields,
        SetRecordVisibleAction = setVisibleAction
      };
    }

    /// <summary>
    /// Returns a button from an optional element. A null element yields the defaults, and otherwise
    /// each missing attribute falls back on its own. Example: Text="Add" with no HelpText gives
    /// Text "Add" and HelpText = defaultHelpText.
    /// </summary>
    private Button ParseButton(XmlElement buttonElement, string defaultText = null, string defaultHelpText = null) {
      if (buttonElement == null)
        return new Button {
          Text = defaultText,
          HelpText = defaultHelpText
        };
      string text = this.GetOptionalAttributeValue(buttonElement, "Text");
      string helpText = this.GetOptionalAttributeValue(buttonElement, "HelpText");
      return new Button {
        Text = text == null ? defaultText : text,
        HelpText = helpText == null ? defaultHelpText : helpText
      };
    }

    /// <summary>
    /// Wraps a single default page, with fields bound under "Model", into a Layout.
    /// </summary>
    private Layout BuildDefaultLayout(IEnumerable<Property> properties, bool includeGeoPanel) {
      return new Layout {
        Pages = new List<F2ExtensionGenerator.Base.Specification.Layouts.Page> {
          BuildDefaultPage(properties, "Model", includeGeoPanel)
        }
      };
    }

    /// <summary>
    /// The page has an outer grid with one row. Its first cell holds an inner grid with one row per
    /// non-predefined property, and includeGeoPanel adds a GeoPanel cell to the right of it in that
    /// same row.
    /// </summary>
    private F2ExtensionGenerator.Base.Specification.Layouts.Page BuildDefaultPage(IEnumerable<Property> properties, string dataFieldNamePrefix, bool includeGeoPanel) {
      List<Row> rows = properties.Where(p => !p.IsPredefinedProperty).Select(p => BuildDefaultPropertyRow(p, dataFieldNamePrefix)).ToList();
      Grid content = new Grid {
        Rows = new List<Row> {
          new Row {
            Cells = new List<Cell> { BuildDefaultCell(new Grid { Rows = rows }) },
            Name = Guid.NewGuid().ToString()
          }
        }
      };
      if (includeGeoPanel) {
        // Rows[0] is the single outer row created just above.
        content.Rows[0].Cells.Add(BuildDefaultCell(new GeoPanel()));
      }


      // Default pages start with empty inline-validation and web-action lists.
      return new F2ExtensionGenerator.Base.Specification.Layouts.Page {
        Content = content,
        InlineValidations = new List<F2ExtensionGenerator.Base.Specification.InternalValidators.InlineValidation>(),
        WebActions = new List<WebAction>()
      };
    }

    /// <summary>
    /// Each cell gets a fresh GUID name and no visibility action.
    /// </summary>
    private Cell BuildDefaultCell(InnerContent cellContent) {
      return new Cell {
        Content = cellContent,
        Name = Guid.NewGuid().ToString(),
        SetVisibleAction = null
      };
    }

    /// <summary>
    /// Builds one row holding a single field for a property. Inside a list template, any property
    /// becomes a record-scoped DataField. Outside one, non-list properties become DataFields and
    /// list properties become ListFields with a generated record layout.
    /// </summary>
    private Row BuildDefaultPropertyRow(Property p, string dataFieldNamePrefix, bool inList = false) {
      Cell cell = null;
      if (inList) {
        // Here dataFieldNamePrefix holds the list name, so list "Items" gives path
        // "Model.Items__TypeTemplate__" with a null binding prefix.
        cell = BuildDefaultCell(new DataField(null) { Name = p.Name, RecordTypePath = "Model." + dataFieldNamePrefix + "__TypeTemplate__" });
      } else if (p.Type.BaseType != ExpressionType.TypeId.List) {
        cell = BuildDefaultCell(new DataField(dataFieldNamePrefix) { Name = p.Name });
      } else {
        string listName = p.Name;
        RecordType recordType = ((ListProperty)p).MyRecordType;

        // ParseButton with a null element simply returns the supplied default text and help text
        // for each button.
        cell = BuildDefaultCell(new ListField(dataFieldNamePrefix) {
          Name = listName,
          Content = BuildDefaultRecordLayout(recordType.Properties.Cast<Property>(), listName),
          AddButton = ParseButton(null, "Create new record"),
          DeleteButton = ParseButton(null, null, "Delete this record"),
          ShowButton = ParseButton(null, null, "Show this record"),
          HideButton = ParseButton(null, null, "Hide this record"),
          ShowAllButton = ParseButton(null, "Show All"),
          HideAllButton = ParseButton(null, "Hide All"),
          RecordTitle = "$Counter$"
        });
      }

      return new Row {
        Cells = new List<Cell> { cell },
        SetVisibleAction = null,
        Name = Guid.NewGuid().ToString()
      };
    }

    /// <summary>
    /// Builds the record layout for a list's template: one row per non-predefined record property,
    /// each built in list mode with the list name as prefix.
    /// </summary>
    private RecordLayout BuildDefaultRecordLayout(IEnumerable<Property> recordProperties, string listName) {
      List<Row> rows = recordProperties.Where(p => !p.IsPredefinedProperty).Select(p => BuildDefaultPropertyRow(p, listName, true)).ToList();
      return new RecordLayout {
        Name = Guid.NewGuid().ToString(),
        Content = new Grid {
          Rows = rows
        }
      };
    }

    /// <summary>
    /// Loads enumeration and set types from a referenced document found in AllUsings under
    /// usingName. Enumerations are read before sets because ParseSetType looks up the enumeration
    /// by name. Unlike ParseTypes, only direct children of TypesDefinition/Types are matched.
    /// </summary>
    private void ParseUsingTypes(string usingName, SubmissionExtension ext) {
      XmlDocument extensionXml = this.AllUsings[usingName].Content;

      ForeachElementInXPath(extensionXml, "//x:TypesDefinition/x:Types/x:Enumeration", delegate (XmlElement typeElement) {
        if (typeElement.Name == "Enumeration")
          ParseEnumerationType(typeElement, ext);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });

      ForeachElementInXPath(extensionXml, "//x:TypesDefinition/x:Types/x:Set", delegate (XmlElement typeElement) {
        if (typeElement.Name == "Set")
          ParseSetType(extensionXml, ext, typeElement);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });
    }

    /// <summary>
    /// Reads type declarations in five passes over all nested Types descendants. The passes run
    /// enumerations, then sets that resolve enumeration names, then records declared by name only,
    /// then lists, and finally a second visit to the records. Reordering them would make the later
    /// kinds fail to find names declared by the earlier ones.
    /// </summary>
    private void ParseTypes(XmlDocument extensionXml, SubmissionExtension ext) {
      ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Types//x:Enumeration", delegate(XmlElement typeElement) {
        if (typeElement.Name == "Enumeration")
          ParseEnumerationType(typeElement, ext);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });

      ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Types//x:Set", delegate(XmlElement typeElement) {
        if (typeElement.Name == "Set")
          ParseSetType(extensionXml, ext, typeElement);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });

      ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Types//x:Record", delegate(XmlElement typeElement) {
        if (typeElement.Name == "Record")
          ParseRecordTypePhase1(extensionXml, ext, typeElement);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });

      ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Types//x:List", delegate(XmlElement typeElement) {
        if (typeElement.Name == "List")
          ParseListType(extensionXml, ext, typeElement);
        else
          ErrorHandler.handleException(new ParserException(String.Format("Unknown type specification '{0}'.", typeElement.Name), GetPathTo(typeElement)));
      });

      // The second record pass has no error branch, since the first pass has already reported
      // unexpected elements.
      ForeachElementInXPath(extensionXml, "//x:F2Extension/x:Types//x:Record", delegate(XmlElement typeElement) {
        if (typeElement.Name == "Record")
          ParseRecordTypePhase2(extensionXml, ext, typeElement);
      });
    }

    /// <summary>
    /// Declares an enumeration type after validating its name. Sort, if given, must be "asc" or
    /// "desc" in any letter case, and it is passed on as written.
    /// </summary>
    private void ParseEnumerationType(XmlElement enumerationElement, SubmissionExtension ext) {
      string name = GetRequiredAttributeValue(enumerationElement, "Name");
      if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength))
        ErrorHandler.handleException(new ParserException(String.Format("Invalid enumeration name '{0}'. Enumeration names are restricted to certain characters, and a maximum length of {1}. See the documentation for identifier naming rules for more detail.", name, Constants.MaxIdentifierLength), GetPathTo(enumerationElement)));

      string sort = this.GetOptionalAttributeValue(enumerationElement, "Sort");

      if (sort != null && sort.ToLower() != "asc" && sort.ToLower() != "desc")
        ErrorHandler.handleError("Invalid Sort value '" + sort + "' for EnumerationType '" + name + "'. Possible values are 'asc' and 'desc'");

      ext.IdentifierScope.DeclareEnumerationType(new EnumerationType(name, ParseEnumerationItems(name, enumerationElement), sort));
    }

    /// <summary>
    /// Collects Item children in document order. Each item's Value must be a valid identifier and
    /// unique within the enumeration by exact string comparison. Titles may repeat. Example: values
    /// "A", "B", "A" report the third item.
    /// </summary>
    private List<EnumerationItem> ParseEnumerationItems(string name, XmlElement enumerationElement) {
      List<EnumerationItem> items = new List<EnumerationItem>();
      ForeachElementInXPath(enumerationElement, "x:Item", delegate(XmlElement itemElement) {
        EnumerationItem item = new EnumerationItem(GetRequiredAttributeValue(itemElement, "Title"), GetRequiredAttributeValue(itemElement, "Value"));
        if (!IdentifierValidation.IdentifierIsValid(item.Value, Constants.MaxIdentifierLength))
          ErrorHandler.handleException(new ParserException(String.Format("Invalid enumeration item value '{0}'. Enumeration item names are restricted to certain characters, and a maximum length of {1}. See the documentation for identifier naming rules for more detail.", item.Value, Constants.MaxIdentifierLength), GetPathTo(enumerationElement)));
        if (items.Any(i => i.Value == item.Value))
          ErrorHandler.handleError("More than one item in the Enumeration type '" + name + "' has the value '" + item.Value + "'.");
        items.Add(item);
      });
      return items;
    }

    private void ParseSetType(XmlDocument extensionXml, SubmissionExtension ext, XmlElement setElement) {
      string name = GetRequiredAttributeValue(setElement, "Name");
      string enumerationTypeName = GetRequiredAttributeValue(setElement, "Type");

      if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength))
        ErrorHandler.handleException(new ParserException("Invalid Set name '" + name + "'.", GetPathTo(setElement)));

      // The error lists the names of all enumeration types declared so far, which helps when a set
      // refers to one that is not yet declared.
      if (!ext.IdentifierScope.IsEnumerationType(enumerationTypeName))
        ErrorHandler.handleException(new ParserException("Invalid Enumeration type '" + enumerationTypeName + "' for Set '" + name + "'. Set type must be an Enumeration. Defined Enumeration types: " + String.Join(",", ext.IdentifierScope.Types.OfType<EnumerationType>().Select(t => "'" + t.Name + "'")), GetPathTo(setElement)));

      // The set holds a reference to the already declared enumeration type.
      ext.IdentifierScope.DeclareSetType(new SetType(name, (EnumerationType)ext.IdentifierScope.GetEnumerationType(enumerationTypeName)));
    }

    /// <summary>
    /// First record pass: only the name is validated and declared, with both remaining constructor
    /// arguments null, so the name can be found before its contents are parsed.
    /// </summary>
    private void ParseRecordTypePhase1(XmlDocument extensionXml, SubmissionExtension ext, XmlElement recordElement) {
      string name = GetRequiredAttributeValue(recordElement, "Name");
      if (!IdentifierValidation.IdentifierIsValid(name, Constants.MaxIdentifierLength))
        ErrorHandler.handleException(new ParserException("Invalid Record name '" + name + "'.", GetPathTo(recordElement)));

      ext.IdentifierScope.DeclareRecordType(new RecordType(name, null, null));
    }
  }
}
