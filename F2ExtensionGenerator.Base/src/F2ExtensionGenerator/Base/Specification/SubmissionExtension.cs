/*
 * Turns a parsed submission-form specification (layout, scoped properties, variables, records,
 * products and case settings) into generated artifacts. These are C# source text for the basic
 * model and MVC process information, a .resources file holding generated JavaScript, and an XML
 * configuration file for the submission service. Each public Create method gathers string
 * fragments from the Build and Create helpers below and hands them, in a merge-data object, to a
 * named template. The helpers mostly walk IdentifierScope, Layout, LayoutDetails and Products.
 * Minimaps and AllActionItems are computed on first read and then cached, so later changes to
 * Layout or the scope are not seen by them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Resources;
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Layouts;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Products;
using F2ExtensionGenerator.Base.Specification.Resources;
using F2ExtensionGenerator.Base.Specification.Types;
using F2ExtensionGenerator.Base.Specification.Validations;
using F2ExtensionGenerator.Base.Specification.Variables;
using PrivaVia.Linq;
using PrivaVia.StringUtility;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.SelfService.Common.DataTypes;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

using Variable = F2ExtensionGenerator.Base.Specification.Variables.Variable;

namespace F2ExtensionGenerator.Base.Specification
{
  /// <summary>
  /// Submission-specific extension: adds the page, product, payment, signature and case settings
  /// that the overridden generation methods read, on top of what Extension holds.
  /// </summary>
  public class SubmissionExtension : Extension
  {
    /// <summary>
    /// A null value is emitted as the literal text "null" for SummaryPageNo; otherwise the number's
    /// text is emitted.
    /// </summary>
    public int? SummaryPageNumber { get; set; }
    /// <summary>
    /// Not set by the constructor and enumerated without a null check by
    /// BuildContentSecurityPolicy, so it must be assigned before CreateMvcProcessInformation runs.
    /// </summary>
    public List<ContentSecurityPolicy> Policies { get; set; }
    /// <summary>
    /// Assigned by callers. Each entry is written between double quotes into a generated string
    /// array by BuildScriptsOrStyles, which needs the list non-null.
    /// </summary>
    public List<string> Scripts { get; set; }
    public List<string> Styles { get; set; }
    /// <summary>
    /// Each resource writes both its own initialization code and its entry in the all-resources
    /// list, so the list must be non-null when process information is generated.
    /// </summary>
    public List<IResource> Resources { get; set; }
    /// <summary>
    /// When null, a default with InitialZoomLevel -1 and PageNo "null" is substituted during
    /// process-information generation.
    /// </summary>
    public GeoPositionsInformation GeoPositions { get; set; }
    public List<string> UsedTextIds { get; set; }

    /// <summary>
    /// Collected from Layout on the first read and cached in _minimaps, so Layout must be set
    /// before the first read. Later layout changes are not reflected.
    /// </summary>
    public IEnumerable<Minimap> Minimaps {
      get {
        if (_minimaps == null)
          _minimaps = this.Layout.GetNextElement<Minimap>().ToList();

        return _minimaps;
      }
    }
    private List<Minimap> _minimaps = null;

    /// <summary>
    /// Passed directly into the process-information merge data without a default.
    /// </summary>
    public ContactInformation Contact { get; set; }
    /// <summary>
    /// When null, or when AdditionalFields is empty, the generated additional-fields expression is
    /// the literal "null".
    /// </summary>
    public ContactPropertiesInformation ContactProperties { get; set; }
    /// <summary>
    /// Read by CreateSubmissionServiceProcessInformation for every case-related element; its
    /// collections are enumerated there without null checks.
    /// </summary>
    public F2Information F2 { get; set; }
    /// <summary>
    /// When null, a default with an empty IdentityProvider and PageNo "null" is substituted.
    /// </summary>
    public SignatureInformation Signature { get; set; }
    /// <summary>
    /// Products order decides the order of generated GetOrders, price and product-definition code.
    /// </summary>
    public ProductList Products { get; set; }
    public PaymentInformation Payment { get; set; }
    public ReplyInformation ReplyInfo { get; set; }

    /// <summary>
    /// Keyed by a name plus an optional parent name. Top-level properties are looked up with a null
    /// parent, and keys whose ParentName equals a property's name count as related pages of that
    /// property. Nothing here fills it; it is only read.
    /// </summary>
    public Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> PropertyName2PageMapping =
      new Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>>();

    /// <summary>
    /// Emitted as the literal "true" or "false" into the process-information template.
    /// </summary>
    public bool LastPageCanModifyProductExpression { get; set; }

    /// <summary>
    /// Cache for AllActionItems; null means it has not been built yet.
    /// </summary>
    private List<ActionItemResult> _AllActionItems = null;

    /// <summary>
    /// Creates the contact, web, F2, login, product, payment and used-text containers. Policies,
    /// Scripts, Styles, Resources, ContactProperties, Signature, ReplyInfo and GeoPositions stay
    /// null until assigned.
    /// </summary>
    public SubmissionExtension(GeneratorConfiguration configuration, string extensionName, ExtensionErrorHandler errorHandler = null) : base(configuration, extensionName, errorHandler) {
      Contact = new ContactInformation();
      Web = new WebInformation();
      F2 = new F2Information();
      Login = new LoginInformation();
      this.Products = new ProductList();
      Payment = new PaymentInformation();
      UsedTextIds = new List<string>();
    }

    /// <summary>
    /// Cast throws InvalidCastException if any scope variable is not a Variable from the
    /// Specification namespace.
    /// </summary>
    internal IEnumerable<Variable> AllGlobalVariables {
      get {
        return IdentifierScope.Variables.Cast<Variable>();
      }
    }

    internal List<ActionItemResult> AllActionItems {
      get {
        // Built once. Items added to the scope, products or layout afterwards are not included.
        if (this._AllActionItems == null) {

          // Union keeps the first occurrence of each item and drops later ones that
          // ActionItemResult's equality treats as equal. The order is properties, then variables,
          // then products (with a null parent), then layout items, then inline-validation items.
          this._AllActionItems = this.IdentifierScope.AllProperties.Select(p => new ActionItemResult(p.ParentProperty, p.Property))
          .Union(this.IdentifierScope.AllVariables.Select(p => new ActionItemResult(p.ParentProperty, p.Variable)))
          .Union(this.Products.Select(p => new ActionItemResult(null, p)))
          .Union(this.AllLayoutActionItems)
          .Union(this.AllInlineValidationActionItems)
          .ToList();
        }
        return this._AllActionItems;
      }
    }

    /// <summary>
    /// Every fragment is computed eagerly in the initializer, so all of its inputs (Minimaps,
    /// LayoutDetails, Layout pages, Products) must be ready before this call.
    /// </summary>
    public override string CreateBasicModel() {
      ModelMergeData data = new ModelMergeData() {
        GetOrdersInternal = CreateBasicGetOrdersInternal(),
        GetOrderPrices = CreateBasicGetPrices(),
        PropertyDefinitions = CreateBasicModelProperties(IdentifierScope.Properties.Cast<Property>()),
        AllPropertyNames = CreateBasicModelPropertyNames(IdentifierScope.Properties.Cast<Property>().Where(p => !p.IsPredefinedProperty)),
        SetValuePropertyNames = CreateBasicModelPropertyNames(GetSetValuePropertyNames()),
        VariableDefinitions = CreateBasicModelVariables(),
        ProductDefinitions = CreateBasicModelProducts(),
        RequiredProperties = CSharpGenerator.GetRequiredActionCSharp(IdentifierScope.Properties.Cast<IActionItem>(), this),
        VisibleProperties = CSharpGenerator.GetVisibleActionCSharp(IdentifierScope.Properties.Cast<IActionItem>(), this),
        DateRangeProperties = CSharpGenerator.GetDateRangeActionsCSharp(IdentifierScope.Properties.Cast<IActionItem>(), this),
        VisiblePages = this.BuildPageVisibility(),
        DropDownSourceExpressions = BuildDropDownSourceExpressions(this.CalculateDropDowns()),
        TypeDefinitions = CreateBasicModelTypes()
      };
      
      // Names the template that the merge data fills; its placeholders correspond to the
      // ModelMergeData members set above.
      string templateName = "BasicModel";
      return this.CreateBasicModel(data, templateName);
    }

    /// <summary>
    /// Return a list of properties that can be set, either when the user fills in formentry or via a service. 
    /// </summary>
    private IEnumerable<Property> GetSetValuePropertyNames() {
      // Build set of all self-service properties in maps
      HashSet<string> selfSelfServicePropertiesSetByMap = new HashSet<string>(Minimaps.DefaultEmpty().SelectMany(m => m.MapToSelfServiceMappings.Select(mm => mm.SelfServiceProperty)));

      // Get all properties that have webactions with output
      HashSet<string> propertiesSetByWebactions = new HashSet<string>();
      // Without LayoutDetails no webaction outputs are collected, and properties then qualify only
      // through a setvalue action or a map.
      if (this.LayoutDetails != null) {
        this.LayoutDetails.WebActions.ForEach(w => {
          // Only webactions outside records that have an Outputs list contribute. Each output's
          // FieldName is taken as a property name that can be set.
          if (!w.IsInRecord && w.Outputs != null)
            foreach (var output in w.Outputs)
              propertiesSetByWebactions.Add(output.FieldName);
        });
      }

      // Get all properties that have dropdownlist(s) with output
      HashSet<string> propertiesSetByDropDownLists = new HashSet<string>();
      // Each output Destination of a dropdown outside a record is collected as a name that can be
      // set. A null LayoutDetails or DropDownLists skips this step.
      this.LayoutDetails?.DropDownLists?.ForEach(d => {
        if (!d.IsInRecord && d.Outputs != null)
          foreach (var output in d.Outputs)
            propertiesSetByWebactions.Add(output.Destination);
      });

      // Reference and List properties are never returned, even when they have a setvalue action or
      // appear as an output.
      HashSet<ExpressionType.TypeId> unsupportedSetValueTypes =
          new HashSet<ExpressionType.TypeId>() { ExpressionType.TypeId.Reference, ExpressionType.TypeId.List };

      // Runs lazily through yield, so the sets above are built only when the caller enumerates.
      // For example, a string property "Age" with no setvalue action is returned if "Age" is a
      // webaction output FieldName, while a List property with the same name would be skipped.
      foreach (var p in IdentifierScope.Properties.Cast<Property>()) {

        // Skip properties with unsupported datatypes
        if (unsupportedSetValueTypes.Contains(p.Type.BaseType)) {
          continue;
        }

        // First condition: Any property with a setvalue action should be thought of as "can be set".
        if (p.Actions.GetValueAction() != null) {
          // The continue stops a property with a setvalue action from also being tested against
          // the name sets, so it is returned at most once.
          yield return p;
          continue;
        }

        // Second condition: Self service properties set by maps.
        // Properties that have dropdowns or webactions that has output.
        if (
          new HashSet<string>[] { selfSelfServicePropertiesSetByMap, propertiesSetByWebactions, propertiesSetByDropDownLists}
          .Any(s => s.Contains(p.Name))) {
          // Matching uses the HashSet's default ordinal, case-sensitive string comparison against
          // p.Name.
          yield return p;
          continue;
        }
      }
    }

    /// <summary>
    /// For each property, emits its model property code and then its display property code. The
    /// page lists come from PropertyName2PageMapping.
    /// </summary>
    protected string CreateBasicModelProperties(IEnumerable<Property> properties) {
      StringBuilder sb = new StringBuilder();

      foreach (var p in properties) {
        
        // A null parent name selects the entry for the top-level property itself.
        var key = new Layout.PropertyToPageMappingKey(p.Name, null);
        // A property with no mapping entry gets an empty page list instead of failing the lookup.
        var pages = PropertyName2PageMapping.ContainsKey(key) ? PropertyName2PageMapping[key] : new List<PageInfo>();
        // Names of mapping keys whose parent is this property. For example, a key named "Street"
        // with parent "Address" yields "Street" for property "Address". The query is lazy and is
        // evaluated inside CreateBasicProperty.
        var relatedVisiblePages = PropertyName2PageMapping.Keys.Where(k => k.ParentName == p.Name).Select(k => k.Name);
        sb.AppendLine(p.CreateBasicProperty(pages, relatedVisiblePages));
        sb.AppendLine(p.CreateDisplayProperty(this.ExtensionName));
      }
      return sb.ToString();
    }

    /// <summary>
    /// The enumerations, records and the set classes of the set properties (top-level and in
    /// records), each declared once.
    /// </summary>
    protected string CreateBasicModelTypes() {
      // Set types are gathered from top-level and record properties and grouped by Name. Two
      // properties sharing a set type name therefore produce one definition, taken from the first
      // one found.
      var setTypes = IdentifierScope.Properties.Concat(IdentifierScope.Records.Values.SelectMany(r => r.Properties))
        .Select(p => p.Type).OfType<Types.SetType>().GroupBy(t => t.Name).Select(g => g.First());
      // Definitions appear in the order enumerations, records, set types. OfType drops any type
      // that does not implement IExtensionType, so such types emit nothing.
      return string.Concat(IdentifierScope.Enumerations.Values.Cast<ExpressionType>().Concat(IdentifierScope.Records.Values).Concat(setTypes)
        .OfType<Types.IExtensionType>().Select(t => t.CreateTypeDefinitionCode(this, this.ExtensionName)));
    }

    /// <summary>
    /// Each name is escaped into a C# string literal before being passed to SmartJoinList with the
    /// brace and comma delimiters shown.
    /// </summary>
    private string CreateBasicModelPropertyNames(IEnumerable<Property> properties) {
      return
        PrivaVia.StringUtility.Utility.SmartJoinList("\n{\n", "}", ",\n",
          properties.Select(p => EscapeForCSharpString(p.Name)))
        ;
    }

    /// <summary>
    /// Same pattern as CreateBasicModelProperties (model property, then display property), but
    /// variables take no page mapping.
    /// </summary>
    protected string CreateBasicModelVariables() {
      StringBuilder sb = new StringBuilder();
      foreach (var v in IdentifierScope.Variables.Cast<Variable>()) {
        sb.AppendLine(v.CreateBasicProperty(this));
        sb.AppendLine(v.CreateDisplayProperty(this.ExtensionName));
      }	      
      return sb.ToString();
    }

    /// <summary>
    /// One AddProductIfIsOrdered fragment per product, in Products order.
    /// </summary>
    protected string CreateBasicGetOrdersInternal() {
      StringBuilder sb = new StringBuilder();
      foreach (Product p in this.Products)
        sb.AppendLine(p.CreateAddProductIfIsOrdered());
      return sb.ToString();
    }

    /// <summary>
    /// One price fragment per product, in the same order as the other product helpers.
    /// </summary>
    protected string CreateBasicGetPrices() {
      StringBuilder sb = new StringBuilder();
      foreach (Product p in this.Products)
        sb.AppendLine(p.CreateGetPrice());
      return sb.ToString();
    }

    /// <summary>
    /// Each product contributes its is-ordered and price property code.
    /// </summary>
    protected string CreateBasicModelProducts() {
      StringBuilder sb = new StringBuilder();
      foreach (Product p in this.Products) {
        sb.AppendLine(p.CreateIsOrderedAndPriceProperty(this));
      }
      return sb.ToString();
    }
    
    protected string BuildDropDownSourceExpressions(IEnumerable<DropDownList> dropDownLists) {
      StringBuilder sb = new StringBuilder();

      foreach (var f in dropDownLists) {
        // A new generator is created for each dropdown, so no generator state carries from one
        // expression to the next.
        CSharpModelExpressionGenerator generator = new CSharpModelExpressionGenerator(this);
        string expression = generator.GenerateCode(f.DataSourceExpression);
        // Emits a read-only property named after DataSourceIdentifier that evaluates the generated
        // expression. For record "Person" and identifier "persons" it emits "public
        // List<Person__Record> persons { get { return ( ... ); } }". The cast throws if the item
        // type is not a record type. The attributes keep the property out of JSON and XML
        // serialization.
        sb.Append($"\r\n[JsonIgnore]\r\n[XmlIgnore]\r\npublic List<{((Types.RecordType)f.DataSourceType.ItemType).Name}__Record> {f.DataSourceIdentifier} {{ get {{ return ( {expression} ); }} }}\r\n");
      }

      return sb.ToString();
    }

    /// <summary>
    /// The merge data is left empty, so the "BasicExtensionModel" template alone supplies the
    /// content.
    /// </summary>
    public override string CreateBasicExtensionModel() {
      ExtensionModelMergeData data = new ExtensionModelMergeData();

      string templateName = "BasicExtensionModel";
      return this.CreateBasicExtensionModel(data, templateName);
    }

    /// <summary>
    /// As with the extension model, the merge data is empty and the "MvcModel" template supplies
    /// the content.
    /// </summary>
    public override string CreateMvcModel() {
      MvcModelMergeData data = new MvcModelMergeData();
      string templateName = "MvcModel";
      return this.CreateMvcModel(data, templateName);
    }

    public override void CreateMvcProcessInformationResources() {
      // Disposing the ResourceWriter at the end of the using block generates and closes the file,
      // so both resources must be added inside the block.
      using (ResourceWriter resourceWriter = new ResourceWriter(this.MvcProcessInformationResourceFilename)) {
        resourceWriter.AddResource("ActionScript", JavaScriptGenerator.GetActionJavaScript(this));
        resourceWriter.AddResource("InlineValidatorScript", JavaScriptGenerator.GetInlineValidatorsJavaScript(this));
      }
    }
    /// <summary>
    /// Computes every fragment first and then builds the merge data. Fragment generation requires
    /// Policies, Scripts, Styles and Resources to be non-null, and Minimaps and dropdowns are read
    /// from Layout.
    /// </summary>
    public override string CreateMvcProcessInformation() {
      string propertyInitialization = this.BuildPropertyInitialization();
      
      string contentSecurityPolicy = this.BuildContentSecurityPolicy();
      string scripts = this.BuildScriptsOrStyles(this.Scripts);
      string styles = this.BuildScriptsOrStyles(this.Styles);

      string resourceInitialization = this.BuildResourceInitialization();
      string allResourcesList = this.BuildAllResourcesList();
      string allPropertiesList = this.BuildAllPropertiesList();
      string allVariablesList = this.BuildAllVariablesList();
      string layoutBuilder = this.BuildLayoutBuilder();
      string pageBuilders = this.BuildPageBuilders();
      string productsBuilder = this.BuildProductsBuilder();
      string externalValidationsForPageBuilder = this.BuildExternalValidationsForPageBuilder(this.Layout);
      string defaultValuesBuilder = this.BuildDefaultValuesBuilder();
      string webActions = this.BuildWebActions(this.LayoutDetails?.WebActions);
      string autoCompletes = this.BuildAutoCompletes(this.LayoutDetails?.AutoCompletes);
      string listOnLoadHandlers = this.BuildListOnLoadHandlers(this.LayoutDetails?.ListOnLoadHandlers);

      // ContactProperties additional fields become a string-array expression. For example,
      // AdditionalFields {"a","b"} gives new string[] { "a", "b" }. A non-null ContactProperties
      // must have non-null AdditionalFields, because its Length is read.
      MvcProcessInformationMergeData data = new MvcProcessInformationMergeData() {
        PropertyInitialization = propertyInitialization,
        ContentSecurityPolicy = contentSecurityPolicy,
        Scripts = scripts,
        Styles = styles,
        ResourceInitialization = resourceInitialization,
        ContactInformation = this.Contact,
        ContactPropertiesInformation = this.ContactProperties,
        ContactPropertiesInformationAdditionalFields = this.ContactProperties == null || this.ContactProperties.AdditionalFields.Length == 0 ?
          "null" :
          "new string[] { \"" + String.Join("\", \"", this.ContactProperties.AdditionalFields) + "\" }",
        SummaryPageNo = this.SummaryPageNumber == null ? "null" : this.SummaryPageNumber.ToString(),
        GeoPositionsInformation = this.GeoPositions ?? new GeoPositionsInformation(){ InitialZoomLevel = -1, PageNo = "null"},
        MinimapInfo = this.MinimapInfosString(this.CalculateMinimapInfo()),
        DropDownLists = this.DropDownListsString(this.CalculateDropDowns()),
        AllResourcesList = allResourcesList,
        AllPropertiesList = allPropertiesList,
        AllVariablesList = allVariablesList,
        LayoutBuilder = layoutBuilder,
        PageBuilders = pageBuilders,
        SignatureInformation = this.Signature ?? new SignatureInformation(){ IdentityProvider = string.Empty, PageNo = "null"},
        Products = this.Products,
        ProductsBuilder = productsBuilder,
        PaymentInformation = this.Payment,
        ReplyInformation = this.ReplyInfo,
        ExternalValidationsForPageBuilder = externalValidationsForPageBuilder,
        DefaultValuesBuilder = defaultValuesBuilder,
        WebActionInitialization = webActions,
        AutoCompleteInitialization = autoCompletes,
        LastPageCanModifyProductExpression = LastPageCanModifyProductExpression ? "true" : "false",
        ListOnLoadHandlers = listOnLoadHandlers,
      };

      // The template's placeholders correspond to the MvcProcessInformationMergeData members
      // filled above.
      string templateName = "SubmissionMvcProcessInformation";
      return this.CreateMvcProcessInformation(data, templateName);
    }

    /// <summary>
    /// Pairs each minimap with the PageNumber of the page that contains it. A null Image gives null
    /// URL, field name and title, and null mappings give an empty property list.
    /// </summary>
    private IEnumerable<MinimapInformation> CalculateMinimapInfo() {
      return Layout.GetNextElement<Page>()
        .SelectMany(p => p.GetNextElement<Minimap>().Select(m => new MinimapInformation(
          m.Name,
          m.MinimapId,
          p.PageNumber,
          m.Image?.Url,
          m.Image?.FieldName,
          m.Image?.Title,
          m.MapToSelfServiceMappings.DefaultEmpty().Select(mm => mm.SelfServiceProperty).ToList()
        )));
    }

    /// <summary>
    /// With no minimaps, the result is the header, an opening brace, an empty line and a closing
    /// brace, which is an empty array initializer.
    /// </summary>
    private string MinimapInfosString(IEnumerable<MinimapInformation> minimapInfos) {
      return
        "new MinimapInformation[]" + "\n" +
        "{" + "\n" +
        minimapInfos.Select(MinimapInfoString).StringJoin($",\n") + "\n" +
        "}"
        ;
    }
    /// <summary>
    /// Arguments in order: escaped name, escaped id, page number written unquoted, escaped image
    /// URL, field name and title, and then a string array of the escaped self-service property
    /// names.
    /// </summary>
    private string MinimapInfoString(MinimapInformation minimapInfo) {
      return
        "new MinimapInformation(" +
        EscapeForCSharpString(minimapInfo.Name) + ", " +
        EscapeForCSharpString(minimapInfo.MinimapId) + ", " +
        $"{minimapInfo.PageNo}," +
        EscapeForCSharpString(minimapInfo.ImageUrl) + ", " +
        EscapeForCSharpString(minimapInfo.ImageFieldName) + ", " +
        EscapeForCSharpString(minimapInfo.ImageTitle) +
        ", new string[] { " + 
          minimapInfo.SelfServicePropertiesSetByMap.Select(EscapeForCSharpString).StringJoin(", ") + " })"; 
    }

    /// <summary>
    /// Walks the layout again on each call. It is called once for the basic model and once for
    /// process information, and each call yields one entry per data field that has a DropDownList.
    /// </summary>
    private IEnumerable<DropDownList> CalculateDropDowns() {
      return Layout.GetNextElement<Page>()
        .SelectMany(p => p.GetNextElement<DataField>().Where(f => f.DropDownList != null))
        .Select(f => f.DropDownList);
    }

    /// <summary>
    /// Same array-initializer shape as MinimapInfosString, with entries separated by a comma and a
    /// newline.
    /// </summary>
    private string DropDownListsString(IEnumerable<DropDownList> dropDownLists) {
      return
        "new DropDownList[]" + "\n" +
        "{" + "\n" +
        dropDownLists.Select(DropDownString).StringJoin($",\n") + "\n" +
        "}"
        ;
    }
    private string DropDownString(DropDownList dropDownList) {
      // Each output's DestinationType is written as the ExpressionType.TypeId member named by the
      // destination property's base type. Outputs and each DestinationProperty must be non-null.
      IEnumerable<string> outputs = dropDownList.Outputs.Select(o => $"new DropDownList.Output {{ Source = {EscapeForCSharpString(o.SourceName)}, Destination = {EscapeForCSharpString(o.Destination)}, DestinationType = ExpressionType.TypeId.{o.DestinationProperty.Type.BaseType} }}");
      return "  new DropDownList\r\n  {\r\n    InternalId = " + EscapeForCSharpString(dropDownList.InternalId) + ",\r\n    DataField = " + EscapeForCSharpString(dropDownList.DataField) + ",\r\n    DataSource = " + EscapeForCSharpString(dropDownList.DataSourceIdentifier) + ",\r\n    Outputs = new DropDownList.Output[] { " + PrivaVia.StringUtility.Utility.Join(",\n", outputs) + " }\r\n  }";
    }

    /// <summary>
    /// A null panel gives the literal "null". Otherwise the result is an object initializer with
    /// the Orientation and NavigationsAllowed enum members named by the panel's values and
    /// PagesInFocus written as a number.
    /// </summary>
    private string NavigationPanelValueStatement(NavigationPanelInformation nav) {
      if (nav == null) {
        return "null";
      } else {
        return "new NavigationPanelInformation { " +
          $"{"Orientation"} = {"OrientationType"}.{nav.Orientation}, " +
          $"{"PagesInFocus"} = {nav.PagesInFocus}, " +
          $"{"NavigationsAllowed"} = {"NavigationsAllowedType"}.{nav.NavigationsAllowed} " +
          "}";
      }
    }
    
    /// <summary>
    /// Registers top-level properties under their own names, and record properties and record
    /// variables under keys of the form "Record__Record:Name".
    /// </summary>
    protected string BuildPropertyInitialization() {
      StringBuilder sb = new StringBuilder();
      foreach (Property p in IdentifierScope.Properties.Cast<Property>()) {
        // Set properties use ProcessSetProperty; all others use ProcessProperty.
        var propertyClassName = p is SetProperty ? "ProcessSetProperty" : "ProcessProperty";
        // Top-level properties pass three arguments: the name, HasValueWhenHidden and
        // AllowExternalDefaultValue, each flag written as a lowercase literal.
        sb.AppendLine("        Properties[\"" + p.Name + "\"] = new "+ propertyClassName + "(\"" + p.Name + "\", " + (p.HasValueWhenHidden ? "true" : "false") + ", " + (p.AllowExternalDefaultValue ? "true" : "false") + ");");
      }
      foreach (PrivaVia.F2.UIRules.Utility.Types.RecordType r in IdentifierScope.Records.Values) {
        string name = r.Name + "__Record";
        foreach (Property p in r.Properties.Cast<Property>()) {
          var propertyClassName = p is SetProperty ? "ProcessSetProperty" : "ProcessProperty";
          // Record properties pass only the name and HasValueWhenHidden. For example, record
          // "Person" with property "Age" gives Properties["Person__Record:Age"] = new
          // ProcessProperty("Age", false) when the flag is false.
          sb.AppendLine("        Properties[\"" + name + ":" + p.Name + "\"] = new " + propertyClassName + "(\"" + p.Name + "\", " + (p.HasValueWhenHidden ? "true" : "false") + ");");
        }
        foreach (Variable v in r.Variables.Cast<Variable>()) {
          // Record variables are always registered as ProcessProperty with the flag false.
          sb.AppendLine("        Properties[\"" + name + ":" + v.Name + "\"] = new ProcessProperty(\"" + v.Name + "\", false);");
        }
      }
      return sb.ToString();
    }

    protected string BuildContentSecurityPolicy() {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("return new ContentSecurityPolicy[]");
      sb.AppendLine("          {");
      foreach (var csp in this.Policies) {
        string values = String.Join("\",\"", csp.Values);
        // Values are joined inside one pair of quotes. For example, {"'self'","x"} gives {
        // "'self'","x" }, while an empty Values list gives { "" }.
        sb.AppendLine("            new ContentSecurityPolicy { Directive = \"" + csp.Directive + "\", Values = new List<string> { \"" + values + "\" } },");
      }
      sb.AppendLine("          };");
      return sb.ToString();
    }

    /// <summary>
    /// Each URL is quoted as given. The trailing comma after the last element is legal in a C#
    /// array initializer.
    /// </summary>
    protected string BuildScriptsOrStyles(List<string> urls) {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("return new string[]");
      sb.AppendLine("          {");
      foreach (string url in urls) {
        sb.AppendLine("            \"" + url + "\",");
      }
      sb.AppendLine("          };");
      return sb.ToString();
    }

    protected string BuildResourceInitialization() {
      StringBuilder sb = new StringBuilder();
      foreach (IResource r in this.Resources) {
        // Every resource appends to the same builder at indent level 4 and receives the extension
        // name.
        r.BuildInitializationCode(sb, 4, this.ExtensionName);
      }
      return sb.ToString();
    }

    protected string BuildAllResourcesList() {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("return new List<KeyValuePair<string, string>>()");
      sb.AppendLine("      {");
      foreach (IResource r in this.Resources) {
        // Each resource adds its own entry to the generated key/value list. The closing "};" is
        // appended without a newline.
        r.BuildJavaScriptLoadCode(sb, 4, this.ExtensionName);
      }

      sb.Append("      };");
      return sb.ToString();
    }

    protected string BuildAllPropertiesList() {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("return new List<string>()");
      sb.AppendLine("      {");
      // Names appear in scope order, matching the order used by BuildPropertyInitialization.
      foreach (Property p in IdentifierScope.Properties.Cast<Property>())
        sb.AppendLine("        \"" + p.Name + "\",");

      sb.Append("      };");
      return sb.ToString();
    }

    protected string BuildAllVariablesList() {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("return new List<ModelVariableInfo>()");
      sb.AppendLine("      {");
      // The explicit loop type casts each scope variable to Variable, and each variable is written
      // by SubmissionExtensionUtility at indent level 4.
      foreach (Variable v in this.IdentifierScope.Variables)
        SubmissionExtensionUtility.BuildVariable(sb, v, 4);

      sb.Append("      };");
      return sb.ToString();
    }

    protected string BuildLayoutBuilder() {
      // Without a layout, the generated builder method just returns null.
      if (this.Layout == null)
        return "return null;";

      // Page i becomes a call to CreatePage{i}(context). For example, three pages give calls to
      // CreatePage0 through CreatePage2, matching the zero-based methods emitted by
      // BuildPageBuilders.
      var builder =
      "Layout l = new Layout\r\n      {\r\n        Pages = new List<Page>\r\n        {\r\n          " +
      String.Join(",\r\n          ", this.Layout.Pages.Select((p, i) => $"CreatePage{i}(context)")) +
      "\r\n        },\r\n        NavigationPanel = " + NavigationPanelValueStatement(Layout.NavigationPanel) + " \r\n      };\r\n\r\n      return l;";

      return builder;
    }

    protected string BuildPageBuilders() {
      string pageBuilders = string.Empty;

      // With no pages, no page-builder methods are emitted.
      if (this.Layout?.Pages == null || this.Layout.Pages.Count == 0)
        return pageBuilders;

      int pageNo = 0;
      // Emits one private CreatePage method per page, numbered in Layout.Pages order so the
      // numbers line up with the calls in BuildLayoutBuilder.
      foreach (Page p in this.Layout.Pages) {
        pageBuilders += $"\r\n    private Page CreatePage{pageNo}(LayoutContext context) {{\r\n      return {p.BuildLayoutConstructor(this.Layout, this)};\r\n    }}\r\n";
        pageNo++;
      }

      return pageBuilders;
    }

    protected string BuildProductsBuilder() {
      // A null product list gives an empty fragment instead of a builder body.
      if (this.Products == null)
        return "";
      string builder =
      "ProductsInformation pi = new ProductsInformation\r\n      {\r\n        Products = new List<Product>\r\n        {\r\n          " +
      String.Join(",\r\n    ", this.Products.Select(p => p.BuildProductConstructor())) +
      "\r\n        }\r\n      };\r\n\r\n      return pi;";

      return builder;
    }

    protected string BuildDefaultValuesBuilder() {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("Dictionary<string, object> defaultDraftValues = new Dictionary<string, object>();");
      // The explicit Property loop type casts every scope property. Properties whose initializer
      // is null contribute no line.
      foreach (Property p in this.IdentifierScope.Properties) {
        var draftValues = p.CreateDefaultDraftValuesInitializer(this, "");
        if (draftValues != null) {
          sb.AppendLine("      " + draftValues);
        }
      }
      sb.AppendLine("      return defaultDraftValues;");
      return sb.ToString();
    }

    protected string BuildPageVisibility() {
      // Without pages, no GetPageVisibility property is generated at all.
      if (this.Layout?.Pages == null || this.Layout.Pages.Count == 0)
        return string.Empty;

      StringBuilder sb = new StringBuilder();
      string tab = new string(' ', 4);

      sb.AppendLine("[XmlIgnore]");
      sb.AppendLine("[JsonIgnore]");
      sb.AppendLine(tab + "public Dictionary<int, bool> GetPageVisibility {");
      sb.AppendLine(tab + "  get {");
      sb.AppendLine(tab + "    return new Dictionary<int, bool>() {");

      int pageNumber = 0;
      foreach (var page in this.Layout.Pages) {
        // A page with no visibility expression is always visible.
        string expressionStr = page.VisibleExpr ?? "true";

        CSharpModelExpressionGenerator generator = new CSharpModelExpressionGenerator(this);
        // The page's expression text is parsed and converted with the self-service converter
        // settings, the scope and the standard method and class repositories, and then turned into
        // C#.
        string expression =
          generator.GenerateCode(
            ExpressionParser.ParseAndConvert(
              expressionStr,
              SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings,
              this.IdentifierScope,
              StandardMethods.BuildRepository(),
              StandardClassTypes.BuildRepository(),
              null));

        // Keys are zero-based page indexes in Layout.Pages order, taken by post-increment.
        sb.AppendLine(tab + $"      {{ {pageNumber++}, {expression} }},");
      }

      // When there are products, one more always-visible entry follows the layout pages. For
      // example, three pages plus products give keys 0 to 3, with key 3 set to true.
      if (Products.Any())
        sb.AppendLine(tab + $"      {{ {pageNumber++}, true }}, // Payment overview page");
      

      sb.AppendLine(tab + "    };");
      sb.AppendLine(tab + "  }");
      sb.AppendLine(tab + "}");
      return sb.ToString();
    }

    private string BuildWebActions(List<WebAction> webActions) {
      // A null list gives an empty fragment.
      if (webActions == null)
        return "";
      StringBuilder sb = new StringBuilder();
      foreach (var webAction in webActions) {
        // Each webaction property becomes one KeyValuePair constructor inside the array body.
        string properties = string.Join(",", webAction.Properties.Select(p => "new KeyValuePair<string, string>(\"" + p.Key + "\", \"" + p.Value + "\")"));
        // A null or empty Outputs list is passed as the literal "null"; otherwise it becomes a
        // List<Output> of the outputs' constructors.
        string outputs = webAction.Outputs != null && webAction.Outputs.Count > 0 ? "new List<Output>() { " + string.Join(", ", webAction.Outputs.Select(o => o.BuildLayoutConstructor())) + " }" : "null";
        // Argument order: id, property name, title, URL, method, format, receiver, secret, the
        // key/value array and the outputs. Method and Format are written as enum member names.
        sb.AppendFormat("  AddWebAction({0}, {1}, {2}, {3}, HttpMethodType.{4}, FormatType.{5}, {6}, {7}, new KeyValuePair<string, string>[] {{ {8} }}, {9});\r\n",
        EscapeForCSharpString(webAction.Id),
        EscapeForCSharpString(webAction.PropertyName),
        EscapeForCSharpString(webAction.Title),
        EscapeForCSharpString(webAction.Url),
        webAction.Method.ToString(),
        webAction.Format.ToString(),
        EscapeForCSharpString(webAction.Receiver),
        EscapeForCSharpString(webAction.Secret),
        properties,
        outputs);
      }
      return sb.ToString();
    }

    private string BuildAutoCompletes(List<AutoComplete> autoCompletes) {
      // A null list gives an empty fragment.
      if (autoCompletes == null)
        return "";

      StringBuilder sb = new StringBuilder();
      foreach (var autoComplete in autoCompletes) {
        string  properties = string.Join(",",autoComplete.Properties.Select(p => "new KeyValuePair<string, string>(\"" + p.Key + "\", \"" + p.Value + "\")"));
        // Unlike webactions, a null Outputs list still yields an empty List<Output> initializer
        // instead of null.
        string outputs = autoComplete.Outputs != null ? string.Join(", ", autoComplete.Outputs.Select(o => "new Output { ServiceParameter = \"" + o.ServiceParameter + "\", FieldName = \"" + o.FieldName + "\" }")) : "";

        sb.Append("  AddAutoComplete(" + EscapeForCSharpString(autoComplete.Id) + ", " + EscapeForCSharpString(autoComplete.PropertyName) + ", " + EscapeForCSharpString(autoComplete.Url) + ", HttpMethodType." + autoComplete.Method.ToString() + ", FormatType." + autoComplete.Format.ToString() + ", " + EscapeForCSharpString(autoComplete.Receiver) + ", " + EscapeForCSharpString(autoComplete.Secret) + ", new KeyValuePair<string, string>[] { " + properties + " },new List<Output> { " + outputs + " } );");
        sb.AppendLine();
      }
      return sb.ToString();
    }

    private string BuildListOnLoadHandlers(Dictionary<int, List<ExtEventHandler>> handlers) {
      // A null handler map gives null, not an empty string.
      if (handlers == null)
        return null;

      StringBuilder sb = new StringBuilder();
      sb.Append("    var result = new Dictionary<int,List<ExtEventHandler>>();\r\n");
      // Each page number key gets one list of handler constructor expressions, and the generated
      // method returns the filled dictionary.
      foreach (var pageNumber in handlers.Keys) {
        var items = PrivaVia.StringUtility.Utility.Join(", ", handlers[pageNumber].Select(h => h.GenerateConstructorCode()));
        sb.AppendLine(string.Format(@"  result[{0}] = new List<ExtEventHandler>() {{ {1} }};", pageNumber, items));
      }
      sb.Append("return result;");
      return sb.ToString();
    }
    
    /// <summary>
    /// The file name is built from the configured binary directory, a backslash, the extension name
    /// and ".config".
    /// </summary>
    public string SubmissionServiceProcessInformationFilename 
      => this.Configuration.SubmissionServiceBinaryDirectory + @"\" + this.ExtensionName + ".config";

    #region Submission Service

    /// <summary>
    /// Null gives an empty string and bool gives lowercase "true" or "false". Any other value is
    /// passed to HttpUtility.HtmlEncode, which encodes the value's text form.
    /// </summary>
    private string HtmlEncode(object value) {
      if (value == null)
        return "";
      else if (value is bool)
        return ((bool)value) ? "true" : "false";
      else
        return HttpUtility.HtmlEncode(value);
    }

    /// <summary>
    /// A null party yields no element. The Organization attribute appears only when
    /// OrganizationPartyNumber has a value. For example, PartyNumber 12 and organization 5 with tag
    /// "Responsible" give &lt;Responsible Organization="5"&gt;12&lt;/Responsible&gt;.
    /// </summary>
    private string GetPartyAndOrganization(F2Information.PartyAndOrganization partyAndOrganization, string tagName) {
      if (partyAndOrganization == null)
        return "";
      var org = !partyAndOrganization.OrganizationPartyNumber.HasValue ? "" : $@" Organization=""{HtmlEncode(partyAndOrganization.OrganizationPartyNumber.Value)}""";
      return $"<{tagName}{org}>{HtmlEncode(partyAndOrganization.PartyNumber)}</{tagName}>";
    }

    /// <summary>
    /// Builds XML fragments for the case settings, minimaps and type declarations, and merges them
    /// into the "SubmissionServiceConfig" template, which is written to
    /// SubmissionServiceProcessInformationFilename. F2's collections must be non-null.
    /// </summary>
    public string CreateSubmissionServiceProcessInformation() {
      string responsible = GetPartyAndOrganization(F2.ResponsibleParty, "Responsible");
      string caseResponsible = GetPartyAndOrganization(F2.ResponsibleCaseParty, "CaseResponsible");
      string caseworkers = "";
      // Case-worker elements are concatenated with no separator between them.
      foreach (var c in this.F2.CaseWorkerParties)
        caseworkers += GetPartyAndOrganization(c, "CaseWorker");
      string keywords = "";
      foreach (var k in F2.Keywords)
        keywords += $"    <Keyword>{HtmlEncode(k)}</Keyword>\n";
      string fields = "";
      // Each F2 field appears here as a Field element with its value, and again further down as a
      // string-typed Property declaration.
      foreach (var p in F2.Fields)
        fields += $@"    <Field Name=""{HtmlEncode(p.Key)}"">{HtmlEncode(p.Value)}</Field>" + "\n";
      string taskGuideKey = "";
      // TaskGuideKey, TaskGuideScript, AccessLevel, CaseTitle, ReceivedMatterTitle and
      // ProgressCode each become an element only when non-null; otherwise they contribute an empty
      // string.
      if (F2.TaskGuideKey != null)
        taskGuideKey = $@"<TaskGuideKey>{HtmlEncode(F2.TaskGuideKey)}</TaskGuideKey>";
      string taskGuideScript = "";
      if (F2.TaskGuideScript != null)
        taskGuideScript = $@"<TaskGuideScript>{HtmlEncode(F2.TaskGuideScript)}</TaskGuideScript>";
      string accessLevel = "";
      if (F2.AccessLevel != null)
        accessLevel = $@"<AccessLevel>{HtmlEncode(F2.AccessLevel)}</AccessLevel>";
      // Journalized is always emitted, as a lowercase boolean through HtmlEncode.
      string journalized = $@"<Journalized>{HtmlEncode(F2.Journalized)}</Journalized>";
      string caseTitle = "";
      if (F2.CaseTitle != null)
        caseTitle = $@"<CaseTitle>{HtmlEncode(F2.CaseTitle)}</CaseTitle>";
      string receivedMatterTitle = "";
      if (F2.ReceivedMatterTitle != null)
        receivedMatterTitle = $@"<ReceivedMatterTitle>{HtmlEncode(F2.ReceivedMatterTitle)}</ReceivedMatterTitle>";
      string progressCode = "";
      if (F2.ProgressCode != null)
        progressCode = $@"<ProgressCode>{HtmlEncode(F2.ProgressCode)}</ProgressCode>";
      string documents = "";
      foreach (var document in F2.Documents)
        documents += $@"    <Document Title=""{HtmlEncode(document.Title)}"" TemplateKey=""{HtmlEncode(document.TemplateKey)}""/>" + "\n";
      
      string minimaps = "";
      // Reading Minimaps here requires Layout to be set. ImageUrl, OpenUrl and CommitUrl
      // attributes are added only when their values are non-empty.
      foreach (var minit in this.Minimaps) {
        string commitUrl  = !String.IsNullOrEmpty(minit.CommitUrl) ? "CommitUrl =\""+HtmlEncode(minit.CommitUrl)+"\"" : "";
        string imgUrl     = !String.IsNullOrEmpty(minit.Image?.Url) ? "ImageUrl=\"" + HtmlEncode(minit.Image.Url) + "\""  : ""; 
        string openUrl    = !String.IsNullOrEmpty(minit.OpenUrl) ? "OpenUrl=\""+HtmlEncode(minit.OpenUrl)+"\"" : ""; 
        minimaps += "    <Minimap Name=\"" + minit.Name + "\" " +  imgUrl  + " "  +  openUrl +  " " + commitUrl +  "/>\n";
      }
      
      
      // Properties and others
      StringBuilder sbProperties = null;
      // The builder is created on the first item, so a form with no properties and no fields gets
      // a null Properties section instead of an empty one.
      foreach (var exProp in this.IdentifierScope.Properties) {
        if (sbProperties == null)
          sbProperties = new StringBuilder().AppendLine("<Properties>");
        // postfix carries extra attributes, such as Elements for set types.
        string typeName = ToSubmissionTypeString(exProp.Type, out var postfix);
        sbProperties.Append("    <Property Name=\"" + exProp.Name + "\" Type=\"" + typeName + "\" " + postfix + "/>");
        sbProperties.AppendLine();
      }
      // F2 fields are declared after the scope properties, always with type string.
      foreach (var p in this.F2.Fields) {
        if (sbProperties == null)
          sbProperties = new StringBuilder().AppendLine("<Properties>");
        sbProperties.Append("    <Property Name=\"" + p.Key + "\" Type=\"string\"/>");
        sbProperties.AppendLine();
      }
      if (sbProperties != null)
        sbProperties.AppendLine("  </Properties>");

      // Record Types
      StringBuilder sbRecordTypes = null;
      // Each record becomes a RecordType element containing one RecordProperty per record
      // property. With no records the section stays null.
      foreach (var exRecord in this.IdentifierScope.Records.Values) {
        if (sbRecordTypes == null)
          sbRecordTypes = new StringBuilder().AppendLine("<RecordTypes>");
        sbRecordTypes.Append("    <RecordType Name=\"" + exRecord.Name + "\">");
        sbRecordTypes.AppendLine();

        foreach (var exProp in exRecord.Properties) {
          string typeName = ToSubmissionTypeString(exProp.Type, out var postfix);
          sbRecordTypes.Append("      <RecordProperty Name=\"" + exProp.Name + "\" Type=\"" + typeName + "\"  " + postfix + "/>");
          sbRecordTypes.AppendLine();
        }
        sbRecordTypes.AppendLine("    </RecordType>");
      }
      if (sbRecordTypes != null)
        sbRecordTypes.AppendLine("  </RecordTypes>");

      // List Types
      StringBuilder sbListTypes = null;
      // Each list type names its record item type. The cast throws if a list's item type is not a
      // record type.
      foreach (var type in this.IdentifierScope.Types.OfType<Types.ListType>()) {
        if (sbListTypes == null)
          sbListTypes = new StringBuilder().AppendLine("<ListTypes>");
        sbListTypes.Append("    <ListType Name=\"" + type.Name + "\" Type=\"" + ((Types.RecordType)type.ItemType).Name + "\"/>");
        sbListTypes.AppendLine();
      }
      if (sbListTypes != null)
        sbListTypes.AppendLine("  </ListTypes>");
      // List Properties
      StringBuilder sbListProperties = null;
      // The property's type is cast to ListType to name its list type.
      foreach (var exProp in this.IdentifierScope.Properties.OfType<ListProperty>()) {
        if (sbListProperties == null)
          sbListProperties = new StringBuilder().AppendLine("<ListProperties>");
        sbListProperties.Append("    <ListProperty Name=\"" + exProp.Name + "\" Type=\"" + ((Types.ListType)exProp.Type).Name + "\"/>");
        sbListProperties.AppendLine();
      }
      if (sbListProperties != null)
        sbListProperties.AppendLine("  </ListProperties>");

      // EnumTypes
      StringBuilder sbEnums = new StringBuilder();
      // Unlike the other sections, this builder always exists, so with no enumerations the
      // EnumTypes merge value is an empty string rather than null.
      if (IdentifierScope.Enumerations != null && IdentifierScope.Enumerations.Any()) {
        sbEnums.AppendLine("<EnumTypes>");
        foreach (var enumDef in IdentifierScope.Enumerations) {
          sbEnums.AppendLine("    <EnumType Name=\"" + enumDef.Key + "\">");
          // Each enumeration item becomes an Item element with its Value and its HTML-encoded
          // Title.
          foreach (var item in enumDef.Value.Items)
            sbEnums.AppendLine("      <Item Value=\"" + item.Value + "\" Title=\"" + HtmlEncode(item.Title) + "\"/>");
          sbEnums.AppendLine("    </EnumType>");
        }
        sbEnums.AppendLine("  </EnumTypes>");
      }

      // Anonymous merge object whose member names correspond to the template's placeholders.
      // JournalPlan, ActionCode and DisposalCode become attributes with a leading space, or an
      // empty string when null. LoginSection is null without a REST login.
      var merge = new {
        Title = HtmlEncode(this.ExtensionTitle),
        Keywords = keywords,
        Fields = fields,
        Responsible = responsible,
        CaseResponsible = caseResponsible,
        CaseWorkers = caseworkers,
        Deadline = this.F2.Deadline,
        JournalPlan = this.F2.JournalPlan == null ? "" : $@" JournalPlan=""{HtmlEncode(this.F2.JournalPlan)}""",
        ActionCode = this.F2.ActionCode == null ? "" : $@" ActionCode=""{HtmlEncode(this.F2.ActionCode)}""",
        DisposalCode = this.F2.DisposalCode == null ? "" : $@" DisposalCode=""{HtmlEncode(this.F2.DisposalCode)}""",
        TaskGuideKey = taskGuideKey,
        TaskGuideScript = taskGuideScript,
        AccessLevel = accessLevel,
        Journalized = journalized,
        CaseTitle = caseTitle,
        ReceivedMatterTitle = receivedMatterTitle,
        Documents = documents,
        Minimaps = minimaps,
        Properties = sbProperties != null ? sbProperties.ToString() : null,
        RecordTypes = sbRecordTypes != null ? sbRecordTypes.ToString() : null,
        ListTypes = sbListTypes != null ? sbListTypes.ToString() : null,
        EnumTypes = sbEnums != null ? sbEnums.ToString() : null,
        LoginSection = F2.F2RestLogin?.GetXml(),
        ProgressCode = progressCode
      };
      // Returns whatever MergeAndWriteToFile returns after writing the merged configuration to the
      // file.
      return TemplateHelper.MergeAndWriteToFile(SubmissionServiceProcessInformationFilename, "SubmissionServiceConfig", merge);
    }

    /// <summary>
    /// Enumerations return the enumeration's own name, and list types return their base type's
    /// name. Set types return their base type's name and set postfix to an Elements attribute; for
    /// example, a set over enumeration "Colors" gives Elements="Colors". Any other type uses its
    /// ToString text with an empty postfix.
    /// </summary>
    private string ToSubmissionTypeString(ExpressionType type, out string postfix) {
      postfix = "";
      if (type is F2ExtensionGenerator.Base.Specification.Types.EnumerationType enumerationType)
        return enumerationType.Name;
      if (type is F2ExtensionGenerator.Base.Specification.Types.ListType) {
        return type.BaseType.ToString();
      }
      if (type is F2ExtensionGenerator.Base.Specification.Types.SetType setType) {
        postfix = "Elements=\"" + setType.Enumeration.Name + "\"";
        return type.BaseType.ToString();
      }
      return type.ToString();
    }
    #endregion 
  }
}
