/*
 * A document node carries file metadata: title, extension, size and MD5 hashes. It also carries
 * version and conflict state, PDF conversion and metadata-removal status, check-out state and mail
 * content headers. The constructors build on each other: the default one sets the defaults, the
 * login one stamps the author and filer, and the file one also reads name, extension, size and
 * date from disk. CopyAllFrom copies every field one by one, including base-class node fields.
 * Static helpers compute MD5 hashes and build a temporary file path. That path is capped by the
 * MaxPathLength app setting, which is read once in the static constructor and defaults to 200.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;
  using log4net;
  using System.Configuration;
  using PrivaVia.Utility;
  using PrivaVia.Database.Generic;
  using PrivaVia.PdfGenerator.Common.Domain;
  using PrivaVia.StringUtility;
  using PrivaVia.DocumentEditors;
  using PrivaVia.Office.Common.Domain;

  [Serializable]
  public class Document : NodeBase
  {
    /// <summary>
    /// A single static logger shared by all Document instances.
    /// </summary>
    public static ILog logger = LogManager.GetLogger(typeof(Document));

    [NonUIProperty]
    public override NodeTypes NodeType
    {
      get { return NodeTypes.Document; }
    }

    /// <summary>
    /// Title of the document.
    /// In the Built in Sharepoint like solution the Title is displayed in de DocumentLibrary.
    /// Is also shown in the NodeSelect
    /// </summary>
    public string Title { get; set; }

    [NonUIProperty]
    public long DocumentId { get; set; }

    [NonUIProperty]
    public bool Active { get; set; }

    [NonUIProperty]
    public short Version { get; set; }

    [NonUIProperty]
    public short ParentVersion { get; set; }

    [NonUIProperty]
    public bool Deleted { get; set; }

    [NonUIProperty]
    public bool Conflicting { get; set; }

    [NonUIProperty]
    public bool ConflictResolved { get; set; }

    [NonUIProperty]
    public long Size { get; set; }

    /// <summary>
    /// Formats Size for display through FileUtils.HumanizeFileSize.
    /// </summary>
    public string FileSizeText
    {
      get
      {
        return FileUtils.HumanizeFileSize(Size);
      }
    }

    [NonUIProperty]
    public string WorkingDocumentMD5 { get; set; }

    [NonUIProperty]
    public string Md5 { get; set; }

    private string _fileExtension;
    [NonUIProperty]
    public string FileExtension
    {
      // The getter never returns null: an unset extension reads as an empty string. The setter
      // lowercases on write, so a null assigned value throws.
      get { return _fileExtension != null ? _fileExtension.ToLower() : ""; }
      set { _fileExtension = value.ToLower(); }
    }

    public int? WorkingDocumentId { get; set; }

    /// <summary>
    /// Strips one leading dot. For example, ".PDF" is stored as ".pdf" and returned as "pdf", and
    /// an empty extension returns an empty string.
    /// </summary>
    public string FileExtensionWithoutDot
    {
      get
      {
        string ext = this.FileExtension;
        return (ext != null && ext.StartsWith(".")) ? ext.Substring(1) : ext;
      }
    }

    [NonUIProperty]
    public int? PdfPages { get; set; }

    [NonUIProperty]
    public string ConverterSource { get; set; }

    [NonUIProperty]
    public DateTime? ConversionTime { get; set; }

    [NonUIProperty]
    public PdfStatusType PdfStatus { get; set; }

    [NonUIProperty]  // Kan ikke være mappet mot en database kolonne, fordi den er varchar(max) i databasen og har plass til mer enn 8000 tegn.
    public virtual string LastPdfErrorUnformatted { get; set; }
    [NonUIProperty]
    public long? PdfContentSize { get; set; }

    [NonUIProperty]
    public MetaDataRemoverStatus MetaDataRemoverStatus { get; set; }

    [NonUIProperty]
    public string LastMetaDataRemoverError { get; set; }

    [NonUIProperty]
    public DateTime FiledDate { get; set; }

    [NonUIProperty]
    public bool HasDocumentError { get; set; }

    [NonUIProperty]
    public int FiledBy { get; set; }

    [NonUIProperty]
    public DateTime AuthorDate { get; set; }

    [NonUIProperty]
    public string AuthorTxt { get; set; }

    private string _versionDescription;
    [NonUIProperty]
    public string VersionDescription
    {
      // A null description reads back as an empty string.
      get { return _versionDescription ?? ""; }
      set { _versionDescription = value; }
    }

    private string _documentDescription;
    [NonUIProperty]
    public string DocumentDescription
    {
      // A null description reads back as an empty string.
      get { return _documentDescription ?? ""; }
      set { _documentDescription = value; }
    }

    private string _externalId;
    /// <summary>
    /// Not mapped to a database column. A null value reads back as an empty string.
    /// </summary>
    [Mapping(Field.Ignored)]
    public string ExternalId
    {
      get { return _externalId ?? ""; }
      set { _externalId = value; }
    }

    [NonUIProperty]
    public StorageTypes StorageType { get; set; }

    [NonUIProperty]
    public string StorageDescription { get; set; }

    [NonUIProperty]
    public long? CopiedFrom { get; set; }

    [NonUIProperty]
    public F2DocumentType F2DocumentType { get; set; }

    [NonUIProperty]
    public bool CheckedOut { get; set; }
    [NonUIProperty]
    public string CheckedOutText { get; set; }
    [NonUIProperty]
    public int? CheckedOutBy { get; set; }

    [NonUIProperty]
    public EditorSpecializationEnum EditorSpecialization { get; set; }

    [NonUIProperty]
    public string ContentId { get; set; }  // SMTP ContentId måste alltid vara unikt i globalt (kan vara :'X πØø-Ÿ636(#àè‡¬ø€”I†‘Ù¶#$^$¨^"‰ˆ$åë:.:ö)', med andra ord...)

    [NonUIProperty]
    public string ContentDisposition { get; set; }

    [NonUIProperty]
    public string Language { get; set; }

    /// <summary>
    /// A case-insensitive search for "inline;" in ContentDisposition. For example, "Inline;
    /// filename=a.png" gives true, while "inline" without the semicolon gives false.
    /// </summary>
    [NonUIProperty]
    public bool IsHiddenDocument { get { return !string.IsNullOrEmpty(this.ContentDisposition) && this.ContentDisposition.ToLower().Contains("inline;"); } }

    /// <summary>
    /// A linked mail document needs both a non-empty ContentId and an inline disposition.
    /// </summary>
    [NonUIProperty]
    public bool IsLinkedMailDocument { get { return !string.IsNullOrEmpty(this.ContentId) && IsHiddenDocument; } }

    [NonUIProperty]
    public OutputManagerTemplateType OutputManagerTemplateType { get; set; }

    [NonUIProperty]
    public TemplateMergeEngineType? TemplateMergeEngine { get; set; }

    [NonUIProperty]
    public bool ShowInCompatibilityMode { get; set; }

    [NonUIProperty]
    public bool AutomaticallyMergable { get; set; }
    #region === Liked nodeId ===
    /// <summary>
    /// Holde den lenkede dokumentet som blir returnert i søking. Denne verdien er kun brukt når søkingen er på med ExpandChildren=true og ExpandLinks = true.
    /// </summary>
    public long? LinkNodeId;
    /// <summary>
    /// Har brukeren lesetilgang til dokumentet. Denne verdien er kun relevant når dokumentet er returnert av søking med ExpandChildren=true og ExpandLinks=true.
    /// </summary>
    public bool Read;
    /// <summary>
    /// Har brukeren skrivetilgang til dokumentet. Denne verdien er kun relevant når dokumentet er returnert av søking med ExpandChildren=true og ExpandLinks=true.
    /// </summary>
    public bool Write;
    /// <summary>
    /// Har brukeren administratortilgang til dokumentet. Denne verdien er kun relevant når dokumentet er returnert av søking med ExpandChildren=true og ExpandLinks=true.
    /// </summary>
    public bool Admin;
    #endregion 

    /// <summary>
    /// Not mapped to a database column. The stored extension already contains its dot, so "Report"
    /// plus ".docx" gives "Report.docx".
    /// </summary>
    [Mapping(Field.Ignored)]
    public string TitleWithFileExtension {
      get { return Title + FileExtension; }
    }

    /// <summary>
    /// Set once per application domain by the static constructor and used as the upper limit by
    /// ToTmpFilePath.
    /// </summary>
    static readonly int maxPathLength;
    static Document()
    {
      var appsetting = ConfigurationManager.AppSettings["MaxPathLength"];
      // A missing setting gives 200. A non-numeric setting makes int.Parse throw, so the type
      // initializer fails.
      maxPathLength = (appsetting == null) ? 200 : int.Parse(appsetting);
    }

    /// <summary>
    /// A new document counts as conflict-resolved and electronically stored, with no output manager
    /// template.
    /// </summary>
    public Document()
    {
      ConflictResolved = true;
      StorageType = StorageTypes.Electronic;
      OutputManagerTemplateType = OutputManagerTemplateType.None;
    }

    /// <summary>
    /// Stamps author and filer, sets both dates to the local time now, and starts at version 1.
    /// </summary>
    public Document(string login, int filedby)
      : this()
    {
      this.AuthorTxt = login;
      this.AuthorDate = DateTime.Now;
      this.FiledBy = filedby;
      this.FiledDate = System.DateTime.Now;
      this.Version = 1;
    }

    /// <summary>
    /// The file path is used both as the source and as the name, so Name becomes the file name
    /// without its extension.
    /// </summary>
    public Document(string filePath, string login, int filedby)
      : this(login, filedby)
    {
      this.SetContentFromFile(filePath, filePath);
    }

    public Document(Document doc)
      : this()
    {
      CopyAllFrom(doc);
    }

    /// <summary>
    /// Throws FileNotFoundException if the file does not exist. A non-null newname always sets
    /// Name. A null newname keeps an existing Name, or takes one from filePath if Name is empty.
    /// The extension always comes from filePath, not from newname, and AuthorDate becomes the
    /// file's last write time.
    /// </summary>
    public void SetContentFromFile(string filePath, string newname)
    {
      var fi = new System.IO.FileInfo(filePath);
      if (!fi.Exists) throw new System.IO.FileNotFoundException(string.Format("The file '{0}' was not found", filePath));
      if (newname != null)
        Name = System.IO.Path.GetFileNameWithoutExtension(newname);
      else if (string.IsNullOrEmpty(Name))
        Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
      FileExtension = System.IO.Path.GetExtension(filePath);
      this.Size = fi.Length;
      this.AuthorDate = fi.LastWriteTime;
    }

    /// <summary>
    /// A field-by-field copy that includes base-class values such as NodeId, parentId and NodePath.
    /// A property added to Document is not copied unless it is also added here.
    /// </summary>
    public void CopyAllFrom(Document doc)
    {
      NodeId = doc.NodeId;
      DisplayIndex = doc.DisplayIndex;
      Name = doc.Name;

      parentId = doc.parentId;
      ParentNodeType = doc.ParentNodeType;
      NodePath = doc.NodePath;

      LinkNodeId = doc.LinkNodeId;
      Read = doc.Read;
      Write = doc.Write;
      Admin = doc.Admin;

      DocumentId = doc.DocumentId;
      Title = doc.Title;
      Active = doc.Active;
      Version = doc.Version;
      ParentVersion = doc.ParentVersion;
      Deleted = doc.Deleted;
      Conflicting = doc.Conflicting;
      ConflictResolved = doc.ConflictResolved;
      Size = doc.Size;
      Md5 = doc.Md5;
      WorkingDocumentMD5 = doc.WorkingDocumentMD5;
      WorkingDocumentId = doc.WorkingDocumentId;
      // Safe to copy because the source getter returns "" instead of null, and the setter would
      // throw on null.
      FileExtension = doc.FileExtension;
      PdfPages = doc.PdfPages;
      PdfStatus = doc.PdfStatus;
      LastPdfErrorUnformatted = doc.LastPdfErrorUnformatted;
      PdfContentSize = doc.PdfContentSize;
      ConversionTime = doc.ConversionTime;
      ConverterSource = doc.ConverterSource;
      MetaDataRemoverStatus = doc.MetaDataRemoverStatus;
      LastMetaDataRemoverError = doc.LastMetaDataRemoverError;
      FiledDate = doc.FiledDate;
      HasDocumentError = doc.HasDocumentError;
      FiledBy = doc.FiledBy;
      CopiedFrom = doc.CopiedFrom;
      F2DocumentType = doc.F2DocumentType;
      CheckedOut = doc.CheckedOut;
      CheckedOutText = doc.CheckedOutText;
      CheckedOutBy = doc.CheckedOutBy;
      EditorSpecialization = doc.EditorSpecialization;
      AuthorTxt = doc.AuthorTxt;
      AuthorDate = doc.AuthorDate;
      DocumentDescription = doc.DocumentDescription;
      VersionDescription = doc.VersionDescription;
      ExternalId = doc.ExternalId;
      ContentId = doc.ContentId;
      ContentDisposition = doc.ContentDisposition;
      Language = doc.Language;
      StorageType = doc.StorageType;
      StorageDescription = doc.StorageDescription;
      OutputManagerTemplateType = doc.OutputManagerTemplateType;
      TemplateMergeEngine = doc.TemplateMergeEngine;
      ShowInCompatibilityMode = doc.ShowInCompatibilityMode;
      AutomaticallyMergable = doc.AutomaticallyMergable;
    }

    /// <summary>
    /// A multi-line debug text. Note that "Author" shows the numeric FiledBy and "DocId" shows
    /// DocumentId.
    /// </summary>
    public string Dump()
    {
      var sb = new System.Text.StringBuilder();
      sb.AppendFormat("Name = {0}\n", Name);
      sb.AppendFormat("Title = {0}\n", Title);
      sb.AppendFormat("FileExtension = {0}\n", FileExtension);
      sb.AppendFormat("Author = {0}\n", FiledBy);
      sb.AppendFormat("Active = {0}\n", Active);
      sb.AppendFormat("FiledDate = {0}\n", FiledDate);
      sb.AppendFormat("Version = {0}\n", Version);
      sb.AppendFormat("ParentVersion = {0}\n", ParentVersion);
      sb.AppendFormat("DocId = {0}\n", DocumentId);
      sb.AppendFormat("NodeId = {0}\n", NodeId);
      sb.AppendFormat("Deleted = {0}\n", Deleted);
      sb.AppendFormat("Conflicting = {0}\n", Conflicting);
      sb.AppendFormat("ConflictResolved = {0}\n", ConflictResolved);
      return sb.ToString();
    }

    /// <summary>
    /// Formats Size as a kilobyte string through Utility.Bytes2KBString.
    /// </summary>
    public string getKBstring
    {
      get
      {
        return Utility.Bytes2KBString(Size);
      }
    }

    #region === File md5 ===

    /// <summary>
    /// MD5 of a byte array, returned as a string by the MD5 helper.
    /// </summary>
    public static string ContentMd5(byte[] content)
    {
      return MD5.CalculateByteArrayHash(content);
    }

    public static string ContentMd5(string filePath)
    {
      var fi = new System.IO.FileInfo(filePath);
      // Returns null when the file does not exist instead of throwing.
      return fi.Exists ? MD5.CalculateFileHash(fi, "x") : null;
    }

    /// <summary>
    /// Hashes the stream through the MD5 helper, passing the same "x" argument as the file
    /// overload.
    /// </summary>
    public static string ContentMd5(System.IO.Stream content)
    {
      return MD5.CalculateStreamHash(content, "x");
    }

    #endregion === File md5 ===

    /// <summary>
    /// Builds tmpDir\DocumentId\name+extension without going past maxPathLength. If the full name
    /// does not fit, the name is shortened and "-NodeId" is added. For example, with a limit of
    /// 200, the prefix "C:\tmp\42\" (10 characters), ".docx" (5) and NodeId 7 ("-7", 2), a
    /// 185-character name gives 200, which is not below 200. The name is then cut to 200-10-2-5 =
    /// 183 characters, and the result is exactly 200 characters long.
    /// </summary>
    public static string ToTmpFilePath(string tmpDir, Document doc, string docExtension)
    {
      // A trailing backslash is trimmed first, so "C:\tmp\" and "C:\tmp" give the same prefix.
      var sb = new System.Text.StringBuilder(tmpDir.TrimEnd('\\'));
      sb.Append("\\").Append(doc.DocumentId).Append("\\");

      string name = PrivaVia.StringUtility.Utility.FixPath(doc.Name);
      // The extension is checked only after the name has been fixed, and a null extension throws.
      if (docExtension == null) throw new Exception("Internal error: Nodetype document without extension");
      if ((sb.Length + name.Length + docExtension.Length) < maxPathLength)
      {
        sb.Append(name).Append(docExtension);
      }
      else
      {
        string addstr = "-" + doc.NodeId.ToString();
        // If there is no room for at least one character of the name, the method throws instead of
        // producing an empty name.
        if (maxPathLength - sb.Length - addstr.Length - docExtension.Length < 1)
        {
          throw new Exception("Path to document " + doc.NodeId.ToString() + " " + sb + " too long");
        }

        sb.Append(name.Substring(0, maxPathLength - sb.Length - addstr.Length - docExtension.Length))
            .Append(addstr).Append(docExtension);
      }

      // A final guard on the length. A path of exactly maxPathLength characters is still accepted.
      if (sb.Length > maxPathLength) throw new Exception("Truncated path '" + sb + "' longer than " + maxPathLength);

      return sb.ToString();
    }
  }
}
