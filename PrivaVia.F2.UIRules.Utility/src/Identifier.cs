/*
 * Holds a dotted identifier as a linked chain, where Id is the first segment and Next holds the
 * rest. Equality compares segments pairwise, and the hash is fixed when the object is built.
 */
namespace PrivaVia.F2.UIRules.Utility
{
	public class Identifier
	{
		public string Id { get; protected set; }
		public Identifier Next { get; protected set; }
		
		protected int HashCode { get; set; }

		public Identifier(string id, Identifier next)
		{
			Id = id;
			Next = next;
			// Computed once from Id and Next's hash text: "a" with Next "b" hashes "a" plus b's
			// hash digits.
			HashCode = (Id + (Next != null ? Next.GetHashCode().ToString() : "")).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var other = obj as Identifier;

			// Never equal to a MemberIdentifier or SetIdentifier, even when their segments match.
			if (other == null || other is MemberIdentifier || other is SetIdentifier) return false;
			
			var equalsNext = ((Next != null) && (other.Next != null) && Next.Equals(other.Next)) ||
			                 ((Next == null) && (other.Next == null));
			
			return equalsNext && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return HashCode;
		}

		public override string ToString()
		{
			return CompleteId;
		}

		public virtual string CompleteId
		{
			// A chain a, b, c prints as "a.b.c".
			get { return Id + (Next != null ? "." + Next.ToString() : ""); }
		}
	}
}
