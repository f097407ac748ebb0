/*
 * Pairs an identifier name with a direct or indirect reference type and compares by value, so
 * these can be kept in hash sets. The helpers test set membership by plain name or as a lambda
 * identifier under a parent.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Collections.Generic;

    public class IdentifierReference
    {
        public string Prefix { get; }
        public string Name { get; protected set; }
        public InfoFieldDefinition.ReferenceType Type { get; protected set; }
        /// <summary>
        /// Computed once in the constructor; the lambda subclass overwrites it to include its
        /// parent.
        /// </summary>
        protected int HashCode { get; set; }

        public IdentifierReference(string name)
            : this(name, InfoFieldDefinition.ReferenceType.Direct)
        {
        }

        public IdentifierReference(string name, InfoFieldDefinition.ReferenceType type)
            : this(null, name, type)
        {
        }

        public IdentifierReference(string prefix, string name, InfoFieldDefinition.ReferenceType type)
        {
            Prefix = prefix;
            Name = name;
            Type = type;
            // Prefix is left out of both the hash and Equals, so references that differ only in
            // prefix are equal; for example, name x, Indirect hashes the string "x/Indirect".
            HashCode = (Name + "/" + Type).GetHashCode();
        }

        public IdentifierReference(FieldReference f) : this(f.Name, f.IsIndirect ? InfoFieldDefinition.ReferenceType.Indirect : InfoFieldDefinition.ReferenceType.Direct)
        {
        }

        public override string ToString()
        {
            return Name + "(" + Type + ")";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IdentifierReference other)) return false;
            return Name == other.Name && Type == other.Type;
        }

        public override int GetHashCode()
        {
            return HashCode;
        }
    }

    public static class IdentifierReferenceHelpers
    {
        /// <summary>
        /// Looks the name up as a Direct reference, so an Indirect entry with the same name is not
        /// found.
        /// </summary>
        public static bool Contains(this HashSet<IdentifierReference> set, string name)
        {
            return set.Contains(new IdentifierReference(name));
        }

        public static bool ContainsLambdaIdentifier(this HashSet<IdentifierReference> set, string name,
                                                    InfoFieldDefinition.ReferenceType type,
                                                    string parent)
        {
            // The parent is wrapped with the same reference type as the identifier itself.
            return set.Contains(new LambdaIdentifierReference(name, type, new IdentifierReference(parent, type)));
        }
    }
}
