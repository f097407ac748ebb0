/*
 * A persistable keyword assignment that links a node to an enumeration item. Its titles and
 * abbreviation are filled by SQL subqueries on EnumTypeItems. Equals and GetHashCode use only Id,
 * and DisplayTitle formats through one format string shared by all instances. Two nested comparers
 * sort keywords by title text.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  using PrivaVia.Database.Generic;
  using PrivaVia.StringUtility;

  [Serializable]
  [Relation("KeyWord")]
  public class KeyWord
  {
    public KeyWord()
    {
    }

    /// <summary>
    /// Copies node, keyword id, title, parent id and abbreviation. Id, ParentTitle, ExternalId and
    /// Changed keep their defaults.
    /// </summary>
    public KeyWord(KeyWord kw)
    {
      NodeId = kw.NodeId;
      KeyWordId = kw.KeyWordId;
      KeyWordTitle = kw.KeyWordTitle;
      ParentId = kw.ParentId;
      Abbreviation = kw.Abbreviation;
    }

    /// <summary>
    /// Builds an unsaved keyword from an enumeration item. NodeId -1 means no node, and a missing
    /// parent becomes -1.
    /// </summary>
    public KeyWord(EnumTypeItem item, string parentTitle)
    {
      NodeId = -1;
      KeyWordId = item.Id;
      KeyWordTitle = item.Title;
      ParentId = item.ParentId.HasValue ? item.ParentId.Value : -1;
      ParentTitle = parentTitle;
      Abbreviation = item.Abbreviation;
      ExternalId = item.ExternalId;
    }

    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long NodeId { get; set; }

    public int KeyWordId { get; set; }

    /// <summary>
    /// Derived columns are filled by the given subquery, keyed on the row's KeywordId or ParentId,
    /// rather than read from a stored column.
    /// </summary>
    [Mapping(Field.Derived, Sql = "select title from EnumTypeItems where id = keyword.KeywordId")]
    public string KeyWordTitle { get; set; }

    public int ParentId { get; set; }

    [Mapping(Field.Derived, Sql = "select title from EnumTypeItems where id = keyword.ParentId")]
    public string ParentTitle { get; set; }

    /// <summary>
    /// Taken from the parent item, not from the keyword item itself.
    /// </summary>
    [Mapping(Field.Derived, Sql = "select abbreviation from EnumTypeItems where id = keyword.ParentId")]
    public string Abbreviation { get; set; }

    /// <summary>
    /// Ignored properties have no column mapping.
    /// </summary>
    [Mapping(Field.Ignored)]
    public bool Changed { get; set; }

    /// <summary>
    /// Getter-only, so only a constructor can set it.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string ExternalId { get; }
    
    /// <summary>
    /// The format string that should be used to generate the displaytitle string
    /// </summary>
    [Mapping(Field.Ignored)]
    public static string KeywordDisplayStringFormat { get; set; }

    [Mapping(Field.Ignored)]
    public string DisplayTitle
    {
      get
      {
        // With no format set, the plain title is shown.
        if (string.IsNullOrEmpty(KeywordDisplayStringFormat))
        {
          return KeyWordTitle;
        }
        else
        {
          // The lower-case keys keywordtitle, parenttitle and keywordid are passed to
          // Utility.MergeText together with the format.
          Hashtable ht = new Hashtable();
          ht["keywordtitle"] = KeyWordTitle;
          ht["parenttitle"] = ParentTitle;
          ht["keywordid"] = KeyWordId;
          return Utility.MergeText(KeywordDisplayStringFormat, ht);
        }
      }
    }

    public override string ToString()
    {
      return KeyWordTitle;
    }

    public override bool Equals(object obj)
    {
      var kw = obj as KeyWord;
      if (kw == null) return false;
      // Two instances with the same Id are equal even when their titles differ. Null and objects
      // of other types are never equal.
      return Id == kw.Id;
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode();
    }

    public class KeyWordStringComparer<T> : IComparer<KeyWord>
    {
      #region IComparer<KeyWord> Members

      public int Compare(KeyWord x, KeyWord y)
      {
        // ToString returns KeyWordTitle, so for a KeyWord this sorts like KeyWordTitleComparer,
        // culture-aware and ignoring case.
        return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
      }

      #endregion
    }

    public class KeyWordTitleComparer<T> : IComparer<KeyWord>
    {
      #region IComparer<KeyWord> Members

      public int Compare(KeyWord x, KeyWord y)
      {
        return string.Compare(x.KeyWordTitle, y.KeyWordTitle, StringComparison.CurrentCultureIgnoreCase);
      }

      #endregion
    }

    public static KeyWordStringComparer<KeyWord> GetKeyWordStringComparer()
    {
      return new KeyWordStringComparer<KeyWord>();
    }

    public static KeyWordTitleComparer<KeyWord> GetKeyWordTitleComparer()
    {
      return new KeyWordTitleComparer<KeyWord>();
    }
  }
}
