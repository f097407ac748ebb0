/*
 * Named record type holding properties and variables. Each set is kept as an array in declaration
 * order and as a dictionary keyed by name. Identifier lookup tries properties before variables.
 * Equality and hashing use only Name.
 */
using PrivaVia.Comparison;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class RecordType : ExpressionType, IEquatable<RecordType>
    {
        public string Name { get; private set; }
        public Property[] Properties { get; private set; }
        public Variable[] Variables { get; private set; }

        protected Dictionary<string, Property> PropertyIndex { get; private set; }
        protected Dictionary<string, Variable> VariableIndex { get; private set; }

        public RecordType(string name, IEnumerable<Property> properties = null, IEnumerable<Variable> variables = null) : base(TypeId.Record)
        {
            Condition.Requires(name, "name").IsNotNullOrEmpty();
            Name = name;
            DeclareProperties(properties);
            DeclareVariables(variables);
        }

        /// <summary>
        /// Replaces both the array and the index together. A null argument gives empty ones, and a
        /// repeated name makes ToDictionary throw ArgumentException.
        /// </summary>
        public void DeclareProperties(IEnumerable<Property> properties)
        {
            Properties = properties?.ToArray() ?? new Property[] { };
            PropertyIndex = properties?.ToDictionary(m => m.Name) ?? new Dictionary<string, Property>();
        }

        /// <summary>
        /// Same replacement rules as DeclareProperties, applied to variables.
        /// </summary>
        public void DeclareVariables(IEnumerable<Variable> variables)
        {
            Variables = variables?.ToArray() ?? new Variable[] { };
            VariableIndex = variables?.ToDictionary(v => v.Name) ?? new Dictionary<string, Variable>();
        }

        public bool IsProperty(string id) { return PropertyIndex.ContainsKey(id); }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name, so check IsProperty first.
        /// </summary>
        public Property GetProperty(string id) { return PropertyIndex[id]; }

        public bool IsVariable(string id) { return VariableIndex.ContainsKey(id); }

        public Variable GetVariable(string id) { return VariableIndex[id]; }

        /// <summary>
        /// A name declared as both a property and a variable counts once here. GetIdentifier
        /// resolves such a name to the property.
        /// </summary>
        public bool IsIdentifier(string id) { return IsProperty(id) || IsVariable(id); }

        public IdentifierDefinition GetIdentifier(string id)
        {
              if (PropertyIndex.TryGetValue(id, out var p))
                return p;
              // Throws KeyNotFoundException when the id is neither a property nor a variable.
              // ContainsIdentifier checks the indexes directly and returns false for such an id.
              return GetVariable(id);
        }

        public bool ContainsIdentifier(string id)
        {
            return IsIdentifier(id);
        }

        public override string ToString() => Name;

        /// <summary>
        /// Two records with the same name are equal even if their members differ.
        /// </summary>
        public bool Equals(RecordType other) {
            return Equals(Name, other.Name);
        }
        public override bool Equals(object obj) => this.CastEquals(obj);
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
