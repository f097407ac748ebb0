/*
 * Declares the public disclosure settings, each a DBAppSetting built from a key, a value of the
 * setting's type, a description, a number and a settings group, with some also flagged as
 * environment or path settings. Several settings only work in pairs: SortDirection with
 * SortProperty, the two RemoveUnwantedFiles checkbox settings, and ExcludeEmptyDossierDocuments
 * with the two EmptyDossierDocument lists. ExcludedDocumentTypes is the only computed member, and
 * it reads IncludeApprovalProcessDocument each time it is accessed.
 */
using System.Collections.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
  public static class PublicDisclosureAppSettings
  {
    /// <summary>
    /// Evaluated on every access, so a changed IncludeApprovalProcessDocument value shows up on the
    /// next read. Each collection expression builds a new HashSet, so a caller that edits the
    /// result cannot affect other callers. For example, false gives a set holding only
    /// ApprovalProcessDocument, and true gives an empty set.
    /// </summary>
    public static HashSet<F2DocumentType>ExcludedDocumentTypes => IncludeApprovalProcessDocument ? [] : [F2DocumentType.ApprovalProcessDocument];

    /// <summary>
    /// Sort direction and sort property are separate settings; by default ascending by title.
    /// </summary>
    public static readonly DBAppSetting<PublicDisclosureSortDirection> SortDirection = new(
          "PublicDisclosureSortDirection",
          PublicDisclosureSortDirection.Ascending,
          "Determines the way public disclosure Sort direction",
          35,
          DBAppSettingGroupEnum.PublicDisclosure
      );
    /// <summary>
    /// Paired with SortDirection. The two defaults together give an ascending sort on title.
    /// </summary>
    public static readonly DBAppSetting<PublicDisclosureSortProperties> SortProperty = new(
          "PublicDisclosureSortProperty",
          PublicDisclosureSortProperties.Title,
          "Determines the way public disclosure sort property",
          35,
          DBAppSettingGroupEnum.PublicDisclosure
      );

    /// <summary>
    /// The default asks for the fullest content level, with documents, requisitions and
    /// endorsements all included.
    /// </summary>
    public static readonly DBAppSetting<IncludedContent> PDFContentToInclude = new(
        "PDFContentToInclude",
        IncludedContent.FullIncludingDocumentsRequisitionsAndEndorsements,
        "Determines the way public disclosure pdf is created",
        35,
        DBAppSettingGroupEnum.PublicDisclosure
    );

    public static readonly DBAppSetting<bool> CreateNewDossierForPublicDisclosure = new(
        "CreateNewDossierForPublicDisclosure",
        false,
        "Create new dossier for new public disclosure",
        35,
        DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// Controls only whether the checkbox is shown. Its starting state comes from
    /// RemoveUnwantedFilesCheckBoxIsChecked, so the two are normally changed together.
    /// </summary>
    public static readonly DBAppSetting<bool> RemoveUnwantedFilesCheckBoxIsVisible = new(
      "RemoveUnwantedFilesCheckBoxIsVisible",
      false,
      "Determines whether the checkbox is shown when creating a public disclosure. If checked, the public disclosure will be filtered based on an xml file (IgnoreFilter).",
      34,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
    );

    /// <summary>
    /// Only matters when RemoveUnwantedFilesCheckBoxIsVisible lets the checkbox appear.
    /// </summary>
    public static readonly DBAppSetting<bool> RemoveUnwantedFilesCheckBoxIsChecked = new(
        "RemoveUnwantedFilesCheckBoxIsChecked",
        false,
        "Determines whether the checkbox is checked by default. If checked, the public disclosure will be filtered based on an xml file (IgnoreFilter).",
        34,
        DBAppSettingGroupEnum.PublicDisclosure,
        DBAppSettingFlagEnum.EnvironmentSetting
    );

    /// <summary>
    /// The on switch for the empty-document filter. EmptyDossierDocumentMd5s and
    /// EmptyDossierDocumentTitles only narrow that filter once this is true.
    /// </summary>
    public static readonly DBAppSetting<bool> ExcludeEmptyDossierDocuments = new(
        "ExcludeEmptyDossierDocuments",
        false,
        "This setting is used to automatically exclude empty dossier documents from public disclosures. Empty dossier documents are defined in EmptyDossierDocumentMd5s.",
        34,
        DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// Also feeds ExcludedDocumentTypes above. While this is false, approval process documents end
    /// up in that exclusion set.
    /// </summary>
    public static readonly DBAppSetting<bool> IncludeApprovalProcessDocument = new(
      "IncludeApprovalProcessDocument",
      false,
      "Determines whether approval process documents are included in public disclosures. They can be ignored using the IgnoreFilter.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure
      );

    /// <summary>
    /// Holds one hex hash string by default. A document counts as empty only if its hash appears in
    /// this list, so an empty array would stop the filter from matching anything.
    /// </summary>
    public static readonly DBAppSetting<string[]> EmptyDossierDocumentMd5s = new(
      "EmptyDossierDocumentMd5s",
      new[] { "9c9b6bfb5e1a7999308979c9b0fae22e" },
      "This setting is used as an array of md5s which corresponds to the possible empty dossier documents. Only applicable if 'ExcludeEmptyDossierDocuments' is set to 'true'.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure
      );

    /// <summary>
    /// A null default here means no title restriction, which is different from an empty array. Code
    /// that reads it has to tell null and empty apart.
    /// </summary>
    public static readonly DBAppSetting<string[]> EmptyDossierDocumentTitles = new(
      "EmptyDossierDocumentTitles",
      null,
      "This setting is used as an array of titles which corresponds to the dossier documents that should be excluded based on their title. The default value is NULL. That means that all empty dossier documents (regardless of titles) will be excluded from public disclosures - only applicable if 'ExcludeEmptyDossierDocuments' is set to 'true' and the dossier document's md5 sum matches one in 'EmptyDossierDocumentMd5s'.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure      
      );


    /// <summary>
    /// Merge fields sit between double dollar signs, for example $$dossier_title$$. The default
    /// also uses $$appendixnumber$$, which is not drawn from dossier data.
    /// </summary>
    public static readonly DBAppSetting<string> DocumentHeaderTemplateString = new(
        "DocumentHeaderTemplateString",
        "== AKT $$dossier_documentnumber$$ == [ $$dossier_title$$ ] == Dokument $$appendixnumber$$ == [ $$document_title$$ ] ==",
        "This setting defines how the black block on top of documents should be laid out in public disclosures. Merge data from dossiers as well as 'appendixnumber' can be used as dollar mergefields.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure
    );


    /// <summary>
    /// A comma-separated list with 13 column names in the default. It includes IsIncluded and
    /// Comment alongside the document and case fields.
    /// </summary>
    public static readonly DBAppSetting<string> ExcelMask = new(
       "ExcelMask",
       "F2CaseNumber,CaseTitle,DocumentNumber,Title,Document.Title,To,From,Responsible,LetterDate,DocumentType,F2DossierNumber,IsIncluded,Comment",
       "Determines which columns from the public disclosure that are include in the Excel result. Available fields for the mask are (separated by comma): Title,DocumentNumber,Responsible,LetterDate,CaseTitle,DocumentAccessType,F2CaseNumber,F2DossierNumber,To,From,DocumentType,Document.Title.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
       );

    public static readonly DBAppSetting<string> ExcelFileName = new(
       "ExcelFileName",
       "PublicDisclosureExcel",
       "The standard file name provided when creating a new public discloure with Excel.",
       35,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
       );

    /// <summary>
    /// Uses a {0} placeholder for the document title. For example, a document titled "Minutes"
    /// becomes "Attached: Minutes" with the default mask.
    /// </summary>
    public static readonly DBAppSetting<string> ExcelDocumentTitlesMask = new(
       "ExcelDocumentTitlesMask",
       "Attached: {0}",
       "The string mask for document titles on Excel public disclosures. Format: 'text: {0}', where the document title will replace {0}. The text will only be translated if it exists in the dictionary.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
       );

    /// <summary>
    /// An integer cap on Excel column size, with a default of 240.
    /// </summary>
    public static readonly DBAppSetting<int> ExcelColumnsMaxSize = new(
       "ExcelColumnsMaxSize",
       240,
       "The maximum size of Excel columns.",
       35,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
       );

    public static readonly DBAppSetting<string> ExcelSheetName = new(
       "ExcelSheetName",
       "pdeExcelDisclosure",
       "The name for the Excel sheet created for the public disclosure. It will be translated if it exists in the dictionary.",
       35,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
       );

    /// <summary>
    /// The single-dollar $F2TemplateDir$ token marks the merge with the template directory, unlike
    /// the $$ fields in the header template. The C# escape "\\" stores a single backslash in the
    /// path.
    /// </summary>
    public static readonly DBAppSetting<string> TemplateDir = new(
      "PublicDisclosureTemplateDir",
      "$F2TemplateDir$\\PublicDisclosureTemplates",
      "Directory for public disclosure templates. Can be an absolute path, or relative to F2TemplateDir (by merging).",
      33,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.Path
    );

    /// <summary>
    /// Only the starting state of the separate-per-case checkbox in the adjust dialog.
    /// </summary>
    public static readonly DBAppSetting<bool> SeperateCasesIsChecked = new(
      "SeperateCasesIsChecked",
      false,
      "This setting determines whether the seperate per case checkbox is checked, in the adjust public disclosure dialog.",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// On by default, unlike most flags here, so duplicate comments get dossier title, dossier id
    /// and case number unless this is turned off.
    /// </summary>
    public static readonly DBAppSetting<bool> AddDossierAndCaseInformationOnDuplicateComments = new(
      "AddDossierAndCaseInformationOnDuplicateComments",
      true,
      "This setting determines whether to add dossier title, dossier id and case number to comment for duplicate documents.",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    public static readonly DBAppSetting<bool> RemoveDuplicateDocumentsIsChecked = new(
      "RemoveDuplicateDocumentsIsChecked",
      false,
      "This setting determines whether the checkbox 'remove duplicate documents' is checked per default.",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// Only affects dossiers added to advanced public disclosures.
    /// </summary>
    public static readonly DBAppSetting<bool> DisableRequisitionsAndEndorsements = new(
      "DisableRequisitionsAndEndorsements",
      false,
      "This setting avoids adding requisition and endorsement when dossiers are added to advanced public disclosures",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    public static readonly DBAppSetting<bool> IncludeFrontPage = new(
      "IncludeFrontPage",
      false,
      "Whether to include a front page (which can contain a table of contents) in the public disclosure pdf.",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// Works with PageNumberLocation below, which sets where the numbers go once this is true.
    /// </summary>
    public static readonly DBAppSetting<bool> AddPageNumbers = new(
      "AddPageNumbers",
      false,
      "Add page numbers to the public disclosure pdf",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// Has no effect while AddPageNumbers is false. The default places numbers at the bottom
    /// center.
    /// </summary>
    public static readonly DBAppSetting<PdfTextPositioning> PageNumberLocation = new(
      "PageNumberLocation",
      PdfTextPositioning.BottomCenter,
      "Where page numbers should be placed in the public disclosure pdf",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

    /// <summary>
    /// While false, users cannot pick an existing case for the disclosure.
    /// </summary>
    public static readonly DBAppSetting<bool> AllowCreationOnExistingCase = new(
      "AllowCreationOnExistingCase",
      false,
      "If false, a new case is always created for the public disclosure/FOI. If true, the user can choose whether to create a new case or use an existing case.",
      34,
      DBAppSettingGroupEnum.PublicDisclosure,
      DBAppSettingFlagEnum.EnvironmentSetting
    );

    /// <summary>
    /// True by default, so OCR handling is skipped when dossiers are added.
    /// </summary>
    public static readonly DBAppSetting<bool> SuppressOcrHandlingOnDossierAddition = new(
      "SuppressOcrHandlingOnDossierAddition",
      true,
      "This setting avoids ocr handling of documents when dossiers are added to a public disclosure in order to avoid an extra document version being created.",
      35,
      DBAppSettingGroupEnum.PublicDisclosure
    );

  }
}
