/*
 * Maps a dossier's membership in a public disclosure, covering the include flag, comment, sort
 * index and final status, along with its documents, requisitions and endorsements. The dossier
 * content is stored as an XML string produced by XmlSerializer. The Dossier property turns it back
 * into an F2Dossier on first access, unless a fallback dossier was set first. Static helpers also
 * convert between Hashtable and XML using DataContractSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.F2Case;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
  [Relation("PublicDisclosureDossier")]
  public class PublicDisclosureDossier
  {
    [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }
    public long PublicDisclosure_Id { get; protected set; }
    public long Dossier_NodeId { get; protected set; }
    /// <summary>
    /// Gets the case number from the case whose node is the parent of this dossier's node.
    /// </summary>
    [Mapping(Field.Derived, Sql = "select f2casenumber from f2case join node on node.parentid=f2case.nodeid where node.id = dossier_nodeid")]
    public string F2CaseNumber { get; set; }
    public DateTime AddedToPublicDisclosure { get; protected set; }
    public int AddedToPublicDisclosureBy_UserId { get; protected set; }
    public bool IsIncluded { get; protected set; }
    public string Comment { get; protected set; }
    public int SortIndex { get; protected set; }
    public InclusionStatusEnum? FinalInclusionStatus { get; set; }
    /// <summary>
    /// Uses the same ranking as document History, applied to all disclosure dossiers that share
    /// this Dossier_NodeId: 2 wins over 1, 1 over 0, and null means no finalized entry.
    /// </summary>
    [Mapping(Field.Derived, Sql="\r\nIsNull\r\n(\r\n  (\r\n    select top 1 2 \r\n    from PublicDisclosureDossier d \r\n    where PublicDisclosureDossier.Dossier_NodeId = d.Dossier_NodeId \r\n      and d.FinalInclusionStatus=2\r\n  ),\r\n  IsNull\r\n  (\r\n    (\r\n      select top 1 1 \r\n      from PublicDisclosureDossier d \r\n      where PublicDisclosureDossier.Dossier_NodeId = d.Dossier_NodeId \r\n        and d.FinalInclusionStatus=1\r\n    ),\r\n    IsNull\r\n    (\r\n      (\r\n        select top 1 0 \r\n          from PublicDisclosureDossier d \r\n          where PublicDisclosureDossier.Dossier_NodeId = d.Dossier_NodeId \r\n            and d.FinalInclusionStatus=0\r\n      ),\r\n      null\r\n    )\r\n  )\r\n)")]
    public InclusionStatusEnum? History { get; protected set; }
    [Mapping(Field.Simple)]
    public List<PublicDisclosureDocument> Documents { get; set; }
    [Mapping(Field.Simple)]
    public List<PublicDisclosureRequisition> Requisitions { get; set; }
    [Mapping(Field.Simple)]
    public List<PublicDisclosureEndorsement> Endorsements { get; set; }
    [Mapping(Field.Simple)]
    private F2Dossier FallbackDossier { get; set; }
    private F2Dossier _dossier;
    /// <summary>
    /// Cached in _dossier after the first non-null result, and a fallback dossier takes priority
    /// over the XML. Once a value is cached, later changes to DossierXmlString or
    /// SetFallbackDossier are ignored. If both sources are empty it returns null and tries again on
    /// the next access.
    /// </summary>
    [Mapping(Field.Simple)]
    public F2Dossier Dossier
    {
      get
      {
        if (_dossier == null)
        {
          if (FallbackDossier != null)
            _dossier = FallbackDossier;
          else
            _dossier = FromStringToDossier(DossierXmlString);
        }
        return _dossier;
      }
    }
    public string DossierXmlString { get; set; }

    public PublicDisclosureDossier() { }
    public PublicDisclosureDossier(long publicDisclosure_Id,
                          long dossier_NodeId,
                          DateTime actionTime,
                          int action_UserId,
                          F2Dossier dossier,
                          bool isIncluded, string comment)
    {
      this.PublicDisclosure_Id = publicDisclosure_Id;
      this.Dossier_NodeId = dossier_NodeId;
      // Only the serialized XML is stored, not the object itself. Dossier later rebuilds a new
      // instance from that text.
      this.DossierXmlString = FromDossierToString(dossier);
      this.AddedToPublicDisclosure = actionTime;
      this.AddedToPublicDisclosureBy_UserId = action_UserId;
      this.IsIncluded = isIncluded;
      this.Comment = comment;
    }

    public void Update(bool isIncluded, string comment)
    {
      this.IsIncluded = isIncluded;
      this.Comment = comment;
    }

    public void SetSortIndex(int index)
    {
      this.SortIndex = index;
    }

    public void Finalize(InclusionStatusEnum finalStatus)
    {
      this.FinalInclusionStatus = finalStatus;
    }

    /// <summary>
    /// Zeroes the auto-increment key and moves the row to another disclosure. Documents, SortIndex,
    /// FinalInclusionStatus and the other fields stay as they are.
    /// </summary>
    public void Reset(long publicDisclosureId)
    {
      this.Id = 0;
      this.PublicDisclosure_Id = publicDisclosureId;
    }

    public static string FromDossierToString(F2Dossier dossier)
    {
      var sb = new StringBuilder();
      var serializer = new XmlSerializer(typeof(F2Dossier));
      // A StringWriter reports UTF-16, so the XML declaration says utf-16. The XmlWriter has to be
      // disposed, and so flushed, before sb is read, or the output may be cut off.
      using (var writer = new StringWriter(sb))
      {
        using (var xmlWriter = XmlWriter.Create(writer))
        {
          serializer.Serialize(xmlWriter, dossier);
        }
      }
      return sb.ToString();
    }

    public static F2Dossier FromStringToDossier (string s)
    {
      // Blank or whitespace-only input returns null, and that is what lets Dossier return null.
      if (string.IsNullOrWhiteSpace(s))
        return null;
      F2Dossier dossier = null;
      var serializer = new XmlSerializer(typeof(F2Dossier));
      using (var strReader = new StringReader(s))
      {
        using (var xmlReader = XmlReader.Create(strReader))
        {
          dossier = (F2Dossier)serializer.Deserialize(xmlReader);
        }
      }
      return dossier;
    }

    public void SetFallbackDossier(F2Dossier dossier)
    {
      FallbackDossier = dossier;    
    }

    public static string FromHashTableToString(Hashtable table)
    {
      var sb = new StringBuilder();
      // The known types are limited to string, DateTime and List<Hashtable>, so a table value of
      // any other type fails to serialize. The reader below has to use the same list.
      var serializer = new DataContractSerializer(typeof(Hashtable), new[] { typeof(string), typeof(DateTime), typeof(List<Hashtable>) });
      using (var writer = new StringWriter(sb))
      {
        using (var xmlWriter = XmlWriter.Create(writer))
        {
          serializer.WriteObject(xmlWriter, table);
        }
      }
      return sb.ToString();
    }

    public static Hashtable FromStringToHashTable(string s)
    {
      if (string.IsNullOrWhiteSpace(s))
        return null;
      var hashTable = new Hashtable();
      var serializer = new DataContractSerializer(typeof(Hashtable), new[] { typeof(string), typeof(DateTime), typeof(List<Hashtable>) });
      using (var strReader = new StringReader(s))
      {
        using (var xmlReader = XmlReader.Create(strReader))
        {
          hashTable = (Hashtable)serializer.ReadObject(xmlReader);
        }
      }
      return hashTable;
    }
  }
}
