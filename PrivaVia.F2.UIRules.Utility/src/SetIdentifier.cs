/*
 * Identifier subclass that compares equal by Id and by its Next link, leaving CompleteId and
 * hashing to the base class.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility;

public class SetIdentifier : Identifier
{
    public SetIdentifier(string id, Identifier next) : base(id, next)
    {
    }

    public override string CompleteId => base.CompleteId;

    public override bool Equals(object obj)
    {
        // A null obj also fails this type test, so it returns false.
        if (!(obj is SetIdentifier))
            return false;

        var castedObj = (SetIdentifier)obj;

        // A match needs equal Ids and either both Next links null or both non-null and equal by
        // Next's own Equals.
        return (Next != null && castedObj.Next != null && Next.Equals(castedObj.Next) ||
                Next == null && castedObj.Next == null) && castedObj.Id == Id;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
