/*
 * Carries the outcome of a merge: the phrases and fields used, the fields whose evaluation was
 * postponed, and the error messages. The constructor stores the given collections as they are
 * passed, and the setters are private.
 */
using System.Collections.Generic;

namespace PrivaVia.OpenXml.Merge;

public class MergeResult
{
    public HashSet<string> PhrasesUsed { get; private set; }
    public HashSet<string> FieldsUsed { get; private set; }
    public HashSet<string> FieldsPostponed { get; private set; }
    public List<string> ErrorMessages { get; private set; }

    public MergeResult(
        HashSet<string> phrasesUsed,
        HashSet<string> fieldsUsed,
        HashSet<string> fieldsPostponed,
        List<string> errorMessages)
    {
        PhrasesUsed = phrasesUsed;
        FieldsUsed = fieldsUsed;
        FieldsPostponed = fieldsPostponed;
        ErrorMessages = errorMessages;
    }

}
