/*
 * Expression type for class values. Two instances are equal when their definitions' names are
 * equal, and the hash code comes from the same name, so equal types hash alike. The constructor
 * rejects a null definition.
 */
using PrivaVia.Comparison;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ClassType : ExpressionType, System.IEquatable<ClassType>
    {
        public IClassTypeDefinition ClassTypeDefinition { get; protected set; }
        public ClassType(IClassTypeDefinition classTypeDefinition)
            : base(TypeId.Class)
        {
            Condition.Requires(classTypeDefinition, nameof(classTypeDefinition)).IsNotNull();

            this.ClassTypeDefinition = classTypeDefinition;
        }

        public override bool Equals(object obj) => this.CastEquals<ClassType, object>(obj);

        public bool Equals(ClassType other)
        {
            return System.Object.Equals(ClassTypeDefinition.Name, other.ClassTypeDefinition.Name);
        }
        public override int GetHashCode() => ClassTypeDefinition.Name.GetHashCode();
    }
}
