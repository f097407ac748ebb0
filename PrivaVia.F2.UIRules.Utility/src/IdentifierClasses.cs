/*
 * Defines the named, typed identifier kinds that rules can refer to, plus a member-access
 * identifier that links a name to its parent. Every definition carries a non-empty name and a
 * non-null ExpressionType. Only Property can be flagged constant; the other kinds call the base
 * constructor without that flag, so it stays false. MemberIdentifier computes its hash from its
 * id, next and parent at construction, and Equals compares the same three parts.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility
{
    public abstract class IdentifierDefinition
    {
        public string Name { get; private set; }
        public ExpressionType Type { get; private set; }
        public bool IsConstant { get; private set; }

        /// <summary>
        /// Validation runs before any property is assigned, so an empty name or a null type fails
        /// construction with nothing set.
        /// </summary>
        public IdentifierDefinition(string name, ExpressionType type, bool isConstant = false)
        {
            Condition.Requires(name, "name").IsNotNullOrEmpty();
            Condition.Requires(type, "type").IsNotNull();
            Name = name;
            Type = type;
            IsConstant = isConstant;
        }
    }

    /// <summary>
    /// A modal property/field. Supports Entity and UI
    /// </summary>
    public class Property : IdentifierDefinition
    {
        public Property(string name, ExpressionType type, bool isConstant = false)
            : base(name, type, isConstant)
        { }
    }

    /// <summary>
    /// In-scope variables. Supports intermediate calculations in Entity/Service layers.
    /// </summary>
    public class Variable : IdentifierDefinition
    {
        /// <summary>
        /// Set once by the constructor; the base constructor is called without isConstant, so a
        /// variable is never constant.
        /// </summary>
        public bool IsAnonymous { get; }

        public Variable(string name, ExpressionType type, bool isAnonymous)
            : base(name, type)
        {
            IsAnonymous = isAnonymous;
        }
    }

    public class LambdaParameter : IdentifierDefinition
    {
        public LambdaParameter(string name, ExpressionType type) : base(name, type) { }
    }

    public class IdentifierType : IdentifierDefinition
    {
        public IdentifierType(string name, ExpressionType type) : base(name, type) { }
    }


    public class MemberIdentifier : Identifier
    {
        public Identifier Parent { get; set; }

        public MemberIdentifier(string id, Identifier next, Identifier parent) : base(id, next)
        {
            Parent = parent;
            // Combines Id with the decimal strings of Next's and Parent's hash codes and hashes
            // the joined string; for example, id "a" with no next and a parent hashing to 7 hashes
            // "a7". It is computed only here, so a later assignment to Parent leaves it unchanged.
            HashCode = (Id + (Next != null ? Next.GetHashCode().ToString() : "") + (Parent != null ? Parent.GetHashCode().ToString() : "")).GetHashCode();
        }
        
        public MemberIdentifier(string id, Identifier parent) : this(id, null, parent)
        { }

        public override bool Equals(object obj)
        {
            if (!(obj is MemberIdentifier o)) return false;
            // Two null values count as equal, a single null counts as unequal, and otherwise
            // Equals on the values decides; Parent is compared by the same rule on the next line.
            var nextEq = Next != null && o.Next != null ? Next.Equals(o.Next) : Next == null && o.Next == null ? true : false;
            var pEq = Parent != null && o.Parent != null ? Parent.Equals(o.Parent) : Parent == null && o.Parent == null ? true : false;
            return nextEq && o.Id == Id && pEq;
        }

        /// <summary>
        /// With a parent, the parent's string form and ": " come before the base id; without one,
        /// the base id is returned as is.
        /// </summary>
        public override string CompleteId => (Parent != null ? Parent.ToString() + ": " : "") + base.CompleteId;

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
