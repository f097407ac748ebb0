/*
 * An identifier reference scoped under a parent reference, so the same name and type under
 * different parents are separate set entries.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    public class LambdaIdentifierReference : IdentifierReference
    {
        public IdentifierReference Parent { get; set; }

        public LambdaIdentifierReference(string name, InfoFieldDefinition.ReferenceType type, IdentifierReference parent)
            : base(name, type)
        {
            Parent = parent;
            // Replaces the base hash so that the parent's text is part of it; for example, name x,
            // Direct, under parent p, Direct hashes the string "p(Direct)/x/Direct".
            HashCode = (Parent?.ToString() + "/" + Name + "/" + Type).GetHashCode();
        }

        public override string ToString() => Parent?.ToString() + "(" + Name + "(" + Type + "))";

        /// <summary>
        /// A null Parent is compared like any other, as the constructor and ToString allow it.
        /// </summary>
        public override bool Equals(object obj) => obj is LambdaIdentifierReference other
            && object.Equals(Parent, other.Parent)
            && Name == other.Name
            && Type == other.Type;

        public override int GetHashCode() => HashCode;
    }
}
