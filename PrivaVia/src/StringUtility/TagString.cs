/*
 * Treats a single string as a list of key/value pairs, written by default as "key=value;" one
 * after another, with both separator characters settable. Every read, write and remove first
 * locates a pair through GetValuePositions, which gives the position of the key separator and of
 * the value separator that closes the pair. WriteValue always drops an existing pair and appends
 * the new one, so a rewritten key moves to the end. A pair with no closing value separator is not
 * found by any lookup.
 */
namespace PrivaVia.StringUtility;

public class TagString
{
    public TagString()
    {
        KeyEndChar = '=';
        ValueEndChar = ';';
    }
    public TagString(string sContents) : this()
    {
        Contents = sContents;
    }
    public string Contents { get; set; }
    public char KeyEndChar { get; set; }
    public char ValueEndChar { get; set; }

    public override string ToString()
    {
        return Contents;
    }
    public void Clear()
    {
        Contents = null;
    }
    /// <summary>
    /// The value may be empty, but the key must be non-empty. Neither part may contain the
    /// separator that would end it early.
    /// </summary>
    public bool ValidKeyValuePair(string sTagKey, string sTagValue)
    {
        if (sTagKey == null || sTagKey.Length == 0 || sTagValue == null)
            return false;
        if (sTagKey.IndexOf(KeyEndChar) >= 0 || sTagValue.IndexOf(ValueEndChar) >= 0)
            return false;
        return true;
    }
    /// <summary>
    /// On success the two positions give the value as the text strictly between them. On every
    /// failure path after validation, both positions are reset to -1.
    /// </summary>
    public bool GetValuePositions(string sTagKey, ref int iKeyEndCharPos, ref int iValueEndCharPos)
    {
        // Passing an empty value checks only the key here.
        if (!ValidKeyValuePair(sTagKey, ""))
            return false;
        if (Contents == null || Contents.Length == 0 || sTagKey == null || sTagKey.Length == 0)
        {
            iKeyEndCharPos = -1;
            iValueEndCharPos = -1;
            return false;
        }
        // Only a match at the start or right after a value separator counts: with
        // "ab=1;b=2;", key "b" skips "ab=" and reads "2".
        int p = Contents.IndexOf($"{sTagKey}{KeyEndChar}");
        // A match at position 0 is always accepted. Each later retry starts one character after
        // the previous hit.
        while (p > 0 && Contents[p - 1] != ValueEndChar)
            p = Contents.IndexOf($"{sTagKey}{KeyEndChar}", p + 1);
        if (p < 0)
        {
            iKeyEndCharPos = -1;
            iValueEndCharPos = -1;
            return false;
        }
        iKeyEndCharPos = p + sTagKey.Length;
        // The search starts just past the key separator, so an empty value such as "a=;" is found
        // with the value separator directly after it.
        iValueEndCharPos = Contents.IndexOf(ValueEndChar, iKeyEndCharPos + 1);
        if (iValueEndCharPos < 0)
        {
            iKeyEndCharPos = -1;
            iValueEndCharPos = -1;
            return false;
        }
        return true;
    }

    public bool ValidTag(string sTagKey)
    {
        int iKeyEndCharPos = 0;
        int iValueEndCharPos = 0;
        if (GetValuePositions(sTagKey, ref iKeyEndCharPos, ref iValueEndCharPos))
            return true;
        else
            return false;
    }
    public string ReadValue(string sTagKey)
    {
        int iKeyEndCharPos = 0;
        int iValueEndCharPos = 0;
        if (GetValuePositions(sTagKey, ref iKeyEndCharPos, ref iValueEndCharPos))
            return Contents.Substring(iKeyEndCharPos + 1, iValueEndCharPos - iKeyEndCharPos - 1);
        else
            return null;
    }

    public bool WriteValue(string sTagKey, string sTagValue)
    {
        int iKeyEndCharPos = 0;
        int iValueEndCharPos = 0;
        if (!ValidKeyValuePair(sTagKey, sTagValue))
            return false;
        // Appending to a null Contents gives just the new pair.
        if (Contents == null || Contents.Length == 0)
        {
            Contents += sTagKey + KeyEndChar + sTagValue + ValueEndChar;
            return true;
        }
        if (GetValuePositions(sTagKey, ref iKeyEndCharPos, ref iValueEndCharPos))
        {
            if (!RemoveTag(sTagKey))
                return false;
        }

        if (Contents != null && Contents.Length > 0)
        {
            // This adds a value separator if the existing text does not end with one, so the new
            // pair does not merge into the previous value.
            if (Contents.Substring(Contents.Length - 1, 1) != ValueEndChar.ToString())
            {
                Contents += ValueEndChar;
            }
        }
        Contents += sTagKey + KeyEndChar + sTagValue + ValueEndChar;
        return true;
    }

    /// <summary>
    /// Returns true whether or not the key was present, and also when Contents is empty.
    /// </summary>
    public bool RemoveTag(string sTagKey)
    {
        int iKeyEndCharPos = 0;
        int iValueEndCharPos = 0;
        if (Contents == null || Contents.Length == 0)
            return true;
        if (GetValuePositions(sTagKey, ref iKeyEndCharPos, ref iValueEndCharPos))
        {
            // This cuts from the first character of the key through the closing value separator.
            // With "a=1;b=2;", removing "a" keeps Substring(4), which is "b=2;".
            Contents = Contents.Substring(0, (iKeyEndCharPos - sTagKey.Length)) + Contents.Substring(iValueEndCharPos + 1);
        }
        return true;
    }
}
