/*
 * Holds the identifiers and user-declared types visible to rule expressions, organised into nested
 * scopes. Properties, variables and lambda parameters go into the current scope's own dictionary,
 * which rejects duplicates only within that scope. Lookups go through Identifiers, which for a
 * child scope is built from its own dictionary and the parent's. Enumeration, set, record and list
 * dictionaries are shared by reference between a scope and every scope created from it. Type names
 * resolve by trying built-in names, then reference types, declared types and finally "input ->
 * output" function types. Derived collections are cached and cleared on each matching declaration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Collections.Dictionary;
using CuttingEdge.Conditions;
using PrivaVia.Linq;

namespace PrivaVia.F2.UIRules.Utility
{
    public class IdentifierDeclarations : IIdentifierDeclarations
    {
        /// <summary>
        /// Lazy caches behind Properties, PropertyMap, Variables and VariableMap; DeclareProperty
        /// or DeclareVariable sets them to null so the next read rebuilds them.
        /// </summary>
        protected IReadOnlyCollection<Property> _properties;
        protected IReadOnlyDictionary<string, Property> _propertyMap;
        protected IReadOnlyCollection<Variable> _variables;
        protected IReadOnlyDictionary<string, Variable> _variableMap;
        /// <summary>
        /// Cache behind Types, cleared by each of the four type-declaring methods.
        /// </summary>
        protected IReadOnlyCollection<ExpressionType> _types;
        /// <summary>
        /// Either passed in by the caller or built lazily by TypeConverterDefinition; child scopes
        /// receive this field's value when they are created.
        /// </summary>
        private ExpressionTypeConverter _typeConverterDefinition;

        /// <summary>
        /// In the root scope this is the same dictionary object as CurrentScopeDeclarations; in a
        /// child scope it is a BinaryStackDictionary over the child's declarations and the parent's
        /// Identifiers.
        /// </summary>
        public IReadOnlyDictionary<string, IdentifierDefinition> Identifiers { get; private set; }

        /// <summary>
        /// Define unique identifiers (Variable, Property, Enumeration, Set)
        /// </summary>
        protected Dictionary<string, IdentifierDefinition> CurrentScopeDeclarations { get; set; }

        /// <summary>
        /// Type names are compared ignoring case, unlike the identifier dictionaries, which use the
        /// default case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, EnumerationType> Enumerations { get; private set; } = new Dictionary<string, EnumerationType>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, SetType> Sets { get; private set; } = new Dictionary<string, SetType>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, RecordType> Records { get; private set; } = new Dictionary<string, RecordType>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, ListType> Lists { get; private set; } = new Dictionary<string, ListType>(StringComparer.OrdinalIgnoreCase);
        protected IReferenceTypeRepository ReferenceTypes { get; set; }

        public IdentifierDeclarations(
            IReferenceTypeRepository referenceTypes = null,
            ExpressionTypeConverter typeConverterDefinition = null )
        {
            CurrentScopeDeclarations = new Dictionary<string, IdentifierDefinition>();
            Identifiers = CurrentScopeDeclarations;
            // Without a repository argument a new ReferenceTypeRepository is created.
            ReferenceTypes = referenceTypes ?? new ReferenceTypeRepository();
            _typeConverterDefinition = typeConverterDefinition;
        }

        IIdentifierResolver IIdentifierResolver.CreateNewScope() => CreateNewScopeInternal();

        IIdentifierDeclarator IIdentifierDeclarator.CreateNewScope() => CreateNewScopeInternal();

        IIdentifierDeclarations IIdentifierDeclarations.CreateNewScope() => CreateNewScopeInternal();

        protected virtual IIdentifierDeclarations CreateNewScopeInternal()
        {
            // The overridable hook builds the instance; its own type dictionaries and identifier
            // dictionaries are then replaced below.
            var result = IdentifierDeclarationsConstructor();
            // These are the same dictionary instances, not copies, so types declared in the child
            // are also seen by the parent and by sibling scopes.
            result.Enumerations = Enumerations;
            result.Records = Records;
            result.Lists = Lists;
            result.Sets = Sets;

            result.CurrentScopeDeclarations = new Dictionary<string, IdentifierDefinition>();
            // The child declares into its own dictionary, so a name already declared in an outer
            // scope can be declared again here without the duplicate check firing.
            result.Identifiers = new BinaryStackDictionary<string, IdentifierDefinition>(result.CurrentScopeDeclarations, Identifiers);
            return result;
        }

        /// <summary>
        /// Subclasses override this so that CreateNewScope returns their own type; the reference
        /// type repository and converter are passed on.
        /// </summary>
        protected virtual IdentifierDeclarations IdentifierDeclarationsConstructor() => new IdentifierDeclarations(ReferenceTypes, _typeConverterDefinition);

        public virtual Property DeclareProperty(
            string name,
            string typeName,
            bool skipUnSupportedTypes = false)
        {
            // With skipUnSupportedTypes set, an unknown type name yields null instead of an
            // exception; otherwise ParseTypeName throws with a message naming the field.
            if (skipUnSupportedTypes)
            {
                if (!TryParseTypeName(typeName, out var type)) return null;
                return DeclareProperty(new Property(name, type));
            }

            return DeclareProperty(new Property(name, ParseTypeName(typeName, $"field '{name}'")));
        }

        public virtual Property DeclareProperty(Property p)
        {
            // The check covers every identifier kind in the current scope, so a property cannot
            // reuse the name of a variable or lambda parameter declared in the same scope.
            if (CurrentScopeDeclarations.ContainsKey(p.Name)) throw new EvaluationException($"The property '{ p.Name }' has already been defined.");
            CurrentScopeDeclarations.Add(p.Name, p);
            _properties = null;
            _propertyMap = null;
            return p;
        }

        public virtual Variable DeclareVariable(
            string name,
            string typeName,
            bool isAnonymous,
            bool skipUnSupportedTypes = false)
        {
            if (skipUnSupportedTypes)
            {
                if (!TryParseTypeName(typeName, out var type)) return null;
                return DeclareVariable(new Variable(name, type, isAnonymous));
            }
            return DeclareVariable(new Variable(name, ParseTypeName(typeName, $"variable '{name}'"), isAnonymous));
        }

        public virtual Variable DeclareVariable(Variable v)
        {
            if (CurrentScopeDeclarations.ContainsKey(v.Name)) throw new EvaluationException($"The variable '{v.Name}' has already been defined.");
            CurrentScopeDeclarations.Add(v.Name, v);
            _variables = null;
            _variableMap = null;
            return v;
        }

        public virtual LambdaParameter DeclareLambdaParameter(string name, ExpressionType type)
        {
            // Lambda parameters feed none of the cached collections, so no cache is cleared here.
            if (CurrentScopeDeclarations.ContainsKey(name)) throw new EvaluationException($"The lambda parameter '{name}' has already been defined.");
            var lParam = new LambdaParameter(name, type);
            CurrentScopeDeclarations.Add(name, lParam);
            return lParam;
        }

        public virtual EnumerationType DeclareEnumerationType(EnumerationType enumeration)
        {
            // Uniqueness is checked against the shared dictionary, ignoring case, so a name
            // already declared in any scope sharing it is rejected.
            if (Enumerations.ContainsKey(enumeration.Name))
                throw new EvaluationException($"The enumeration '{enumeration.Name}' has already been defined.");
            Enumerations.Add(enumeration.Name, enumeration);
            _types = null;
            return enumeration;
        }

        public virtual SetType DeclareSetType(SetType set)
        {
            if (Sets.ContainsKey(set.Name)) throw new EvaluationException($"The set '{set.Name}' has already been defined.");
            Sets.Add(set.Name, set);
            _types = null;
            return set;
        }

        public virtual RecordType DeclareRecordType(RecordType record)
        {
            if (Records.ContainsKey(record.Name))
                throw new EvaluationException($"The record '{record.Name}' has already been defined.");
            Records.Add(record.Name, record);
            _types = null;
            return record;
        }

        public virtual ListType DeclareListType(ListType list)
        {
            if (Lists.ContainsKey(list.Name))
                throw new EvaluationException($"The list '{list.Name}' has already been defined.");
            Lists.Add(list.Name, list);
            _types = null;
            return list;
        }

        public virtual void PromoteList(Property parent)
        {
            // Only a property whose type is a ListType is accepted; anything else throws.
            if (!(parent.Type is ListType))
                throw new EvaluationException($"Property '{parent.Name}' is not a list.");

            var parentList = parent.Type as ListType;
            var itemType = parentList.ItemType as RecordType;

            // For a list whose items are not records, nothing is declared. Otherwise the record's
            // members, the list property itself, a __ParentName string property and a Counter
            // lambda parameter are added to this scope in that order. A name clash throws part way
            // and leaves the earlier declarations in place.
            if (itemType != null)
            {
                PromoteRecord(itemType);
                DeclareProperty(parent);
                DeclareProperty(new Property("__ParentName", ExpressionType.StringType));
                DeclareLambdaParameter("Counter", ExpressionType.IntegerType);
            }
        }

        /// <summary>
        /// Variables are declared before properties, and each passes through the current scope's
        /// duplicate check.
        /// </summary>
        public virtual void PromoteRecord(RecordType recordType)
        {
            foreach (Variable v in recordType.Variables)
                DeclareVariable(v);
            foreach (Property p in recordType.Properties)
                DeclareProperty(p);
        }

        public virtual ExpressionType ParseTypeName(string typeName, string context)
        {
            // The context text is used only in the error message, e.g. "Unknown type 'foo' for
            // field 'x'".
            if (TryParseTypeName(typeName, out var result)) return result;
            throw new EvaluationException($"Unknown type '{typeName}' for {context}");
        }

        public static bool TryParseBuiltinTypeName(string typeName, out ExpressionType type)
        {
            // Matching ignores case; a null name fails here with an exception.
            typeName = typeName.ToLower();

            // Several names share one type: string, text, phonenumber and email all give
            // StringType, while document creates a new DocumentType on each call.
            if (typeName == "bool") type = ExpressionType.BoolType;
            else if (typeName == "int") type = ExpressionType.IntegerType;
            else if (typeName == "decimal") type = ExpressionType.DecimalType;
            else if (typeName == "double") type = ExpressionType.DoubleType;
            else if (typeName == "date") type = ExpressionType.DateType;
            else if (typeName == "string" || typeName == "text") type = ExpressionType.StringType;
            else if (typeName == "document") type = new DocumentType();
            else if (typeName == "timespan") type = ExpressionType.TimeSpanType;
            else if (typeName == "phonenumber") type = ExpressionType.StringType;
            else if (typeName == "email") type = ExpressionType.StringType;
            else if (typeName == "set") type = ExpressionType.SetType;
            else
            {
                // On failure the out value is UnknownType, not null.
                type = ExpressionType.UnknownType;
                return false;
            }
            return true;
        }

        public virtual bool TryParseTypeName(string typeName, out ExpressionType type)
        {
            Condition.Requires(typeName, nameof(typeName)).IsNotNull();

            typeName = typeName.ToLower();
            // Built-in names are checked first, so a declared type named like one, e.g. "date", is
            // never reached through this method.
            if (!TryParseBuiltinTypeName(typeName, out type))
            {
                // After the built-ins, the order is reference types, enumerations, sets, records,
                // lists, then function types, and the first match wins. Reference types receive
                // the lower-cased name.
                if (ReferenceTypes.TryGetReferenceType(typeName, out var referenceType))
                    type = referenceType;
                else if (Enumerations.ContainsKey(typeName))
                    type = Enumerations[typeName];
                else if (Sets.ContainsKey(typeName))
                    type = Sets[typeName];
                else if (Records.ContainsKey(typeName))
                    type = Records[typeName];
                else if (Lists.ContainsKey(typeName))
                    type = Lists[typeName];
                else if ((type = TryParseFunctionType(typeName)) == null)
                {
                    type = ExpressionType.UnknownType;
                    return false;
                }
            }

            return true;
        }

        private LambdaType TryParseFunctionType(string type)
        {
            // "int -> string" splits into "int" and "string", and each part is parsed recursively,
            // giving a LambdaType with one int input and a string result. "int -> int -> int"
            // gives three parts, and "->int" gives one because empty parts are dropped; both
            // return null.
            var args = type.Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            return args.Count == 2 && TryParseTypeName(args[0], out var inputType) &&
                        TryParseTypeName(args[1], out var resultType) ?
                        new LambdaType(new[] { inputType }, resultType) : null;
        }

        public virtual object Coerce(string identifier, object value, bool silent = false, bool nullable = true)
        {
            Condition.Requires(identifier, nameof(identifier)).IsNotNull();

            // With silent set, an unknown identifier returns the value unchanged instead of
            // throwing.
            if (!Identifiers.ContainsKey(identifier))
            {
                if (silent) return value;
                throw new EvaluationException($"Unknown identifier '{identifier}'.");
            }

            var prop = Identifiers[identifier];
            return Coerce(prop, value, silent, nullable);
        }

        public virtual object Coerce(IdentifierDefinition prop, object value, bool silent = false, bool nullable = true)
        {
            // Conversion is delegated to ValueConverter with the definition's name and type, and
            // the silent and nullable flags are passed on.
            return ValueConverter.Coerce(prop.Name, value, prop.Type, silent, nullable);
        }

        public virtual bool IsProperty(string id)
        {
            // The Is* identifier checks reuse the Get* lookups with throwing turned off, so they
            // also test the kind: IsProperty is false for a name bound to a variable.
            return GetProperty(id, false) != null;
        }

        public virtual bool IsVariable(string id)
        {
            return GetVariable(id, false) != null;
        }

        public virtual bool IsIdentifier(string id)
        {
            return GetIdentifier(id, false) != null;
        }

        public virtual bool IsLambdaParameter(string id)
        {
            return GetLambdaParameter(id, false) != null;
        }

        public virtual bool IsEnumerationType(string id)
        {
            // The type checks go straight to the shared, case-insensitive dictionaries.
            return Enumerations.ContainsKey(id);
        }

        public virtual bool IsSetType(string id)
        {
            return Sets.ContainsKey(id);
        }

        public virtual bool IsRecordType(string id)
        {
            return Records.ContainsKey(id);
        }

        public virtual bool IsListType(string id)
        {
            return Lists.ContainsKey(id);
        }

        public virtual bool IsDeclaredTypeName(string id)
        {
            return Enumerations.ContainsKey(id) || Sets.ContainsKey(id) || Records.ContainsKey(id) || Lists.ContainsKey(id);
        }

        public virtual IdentifierDefinition GetIdentifier(string id)
        {
            return GetIdentifier(id, true);
        }

        protected virtual IdentifierDefinition GetIdentifier(string id, bool doThrow)
        {
            // Only this lookup returns null for a null id; the typed lookups below pass the id
            // straight to Identifiers.
            if (id == null) return null;

            if (Identifiers.TryGetValue(id, out var prop)) return prop;

            if (doThrow) throw new EvaluationException($"Unknown identifier '{id}'");
            return null;
        }

        public virtual Property GetProperty(string id)
        {
            return GetProperty(id, true);
        }

        protected virtual Property GetProperty(string id, bool doThrow)
        {
            // A name bound to a different identifier kind is treated as not found.
            if (Identifiers.TryGetValue(id, out var prop) && prop is Property) return (Property)prop;

            if (doThrow) throw new EvaluationException($"Unknown property '{id}'");
            return null;
        }

        public virtual Variable GetVariable(string id)
        {
            return GetVariable(id, true);
        }

        protected virtual Variable GetVariable(string id, bool doThrow)
        {
            if (Identifiers.TryGetValue(id, out var prop) && prop is Variable) return (Variable)prop;

            if (doThrow) throw new EvaluationException($"Unknown variable '{id}'");
            return null;
        }

        public virtual LambdaParameter GetLambdaParameter(string id)
        {
            // Unlike GetProperty and GetVariable, this public overload does not throw and returns
            // null when the name is missing.
            return GetLambdaParameter(id, false);
        }

        protected virtual LambdaParameter GetLambdaParameter(string id, bool doThrow)
        {
            if (Identifiers.TryGetValue(id, out var prop) && prop is LambdaParameter) return (LambdaParameter)prop;

            if (doThrow) throw new EvaluationException($"Unknown lambda parameter '{id}'");
            return null;
        }

        public virtual EnumerationType GetEnumerationType(string id)
        {
            if (IsEnumerationType(id)) return Enumerations[id];
            throw new EvaluationException($"Unknown enumeration '{id}'");
        }

        public virtual SetType GetSetType(string id)
        {
            if (IsSetType(id)) return Sets[id];
            throw new EvaluationException($"Unknown set '{id}'");
        }

        public virtual RecordType GetRecordType(string id)
        {
            if (Records.ContainsKey(id)) return Records[id];
            throw new EvaluationException($"Unknown record '{id}'");
        }

        public virtual ListType GetListType(string id)
        {
            if (Lists.ContainsKey(id)) return Lists[id];
            throw new EvaluationException($"Unknown list '{id}'");
        }

        public virtual ExpressionType GetType(string id)
        {
            // Only declared types are searched, in the order enumeration, set, record, list;
            // built-in and reference types are not found here.
            if (IsEnumerationType(id)) return Enumerations[id];
            if (IsSetType(id)) return Sets[id];
            if (Records.ContainsKey(id)) return Records[id];
            if (Lists.ContainsKey(id)) return Lists[id];
            throw new EvaluationException($"Unknown type '{id}'");
        }

        public virtual ExpressionType GetRecordFieldType(string identifier, string recordType)
        {
            Condition.Requires(identifier, nameof(identifier)).IsNotNull();
            Condition.Requires(recordType, nameof(recordType)).IsNotNull();

            // A missing record or a missing field yields UnknownType rather than an exception.
            if (Records.ContainsKey(recordType) && Records[recordType].IsProperty(identifier))
                return Records[recordType].GetProperty(identifier).Type;
            return ExpressionType.UnknownType;
        }

        public bool IsLocalProperty(string id)
        {
            // Looks only at the current scope's own declarations and ignores outer scopes.
            if (!CurrentScopeDeclarations.TryGetValue(id, out var def)) return false;
            return def is Property;
        }

        /// <summary>
        /// Built on first read from Identifiers.Values and kept until the next DeclareProperty.
        /// </summary>
        public virtual IReadOnlyCollection<Property> Properties => _properties ?? (_properties = Identifiers.Values.OfType<Property>().ToReadOnlyCollection());
        /// <summary>
        /// Keyed by Name; ToDictionary throws if two entries in Properties share a name.
        /// </summary>
        public virtual IReadOnlyDictionary<string, Property> PropertyMap => _propertyMap ?? (_propertyMap = Properties.ToDictionary(p => p.Name));
        public virtual IReadOnlyCollection<Variable> Variables => _variables ?? (_variables = Identifiers.Values.OfType<Variable>().ToReadOnlyCollection());
        public virtual IReadOnlyDictionary<string, Variable> VariableMap => _variableMap ?? (_variableMap = Variables.ToDictionary(p => p.Name));

        /// <summary>
        /// Union drops repeated entries by default equality; reference types are fetched again only
        /// after the cache has been cleared.
        /// </summary>
        public virtual IReadOnlyCollection<ExpressionType> Types => _types ?? (_types =
            Enumerations.Values.Select(e => (ExpressionType)e).Union(Records.Values).Union(Lists.Values).Union(Sets.Values).Union(ReferenceTypes.GetReferenceTypes()).ToReadOnlyCollection());

        public ExpressionTypeConverter TypeConverterDefinition
        {
            get
            {
                // Built once from the Types present at that moment; later type declarations clear
                // _types but do not rebuild an existing converter.
                if (_typeConverterDefinition == null)
                {
                    _typeConverterDefinition = new ExpressionTypeConverter(Types);
                }
                return _typeConverterDefinition;
            }
        }
    }
}
