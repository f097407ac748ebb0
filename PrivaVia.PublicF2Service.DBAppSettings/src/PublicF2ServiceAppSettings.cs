/*
 * Declares the database-backed application settings for the PublicF2Service group as shared static
 * fields. Each field is built once with a key, a default value, a description, a number and the
 * PublicF2Service group. The fields do not depend on each other at construction. Two of the
 * defaults contain $-delimited tokens rather than plain literal text.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.PublicF2Service.DBAppSettings;

/// <summary>
/// Every member is static, so the settings are read through the class name and no instance is ever
/// needed.
/// </summary>
public class PublicF2ServiceAppSettings
{
    /// <summary>
    /// Where the field name lacks the PublicF2Service prefix, as here and for TemplatesDir, the
    /// stored key adds it, so the field name and the key are not always the same.
    /// </summary>
    public static readonly DBAppSetting<string> LicenseFilePath = new("PublicF2ServiceLicenseFilePath", null, "Path to the license file.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    /// <summary>
    /// Base URL with a null default. The relative API paths below are separate settings, and each
    /// of their defaults ends in "?token=" with nothing after the equals sign.
    /// </summary>
    public static readonly DBAppSetting<string> PublicF2ServiceURL = new("PublicF2ServiceURL", null, "Determines the URL for the PublicF2Service, when left to the default value ('NULL') the service will not be used.\r\n\r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    public static readonly DBAppSetting<string> PublicF2ServiceDocumentApiURL = new("PublicF2ServiceDocumentApiURL", "api/Document/?token=", "Determines the Document Api part of the URL defined in the PublicF2Service.\r\n\r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    /// <summary>
    /// Both token secret settings default to null, so no secret value appears in the code.
    /// </summary>
    public static readonly DBAppSetting<string> ExternalDocumentLinkTokenSecret = new("ExternalDocumentLinkTokenSecret", null, "Sets the token secret, which much match the equivalent one from the recipient service, when left to the default value ('NULL') the link will not be created.\r\n      \r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    /// <summary>
    /// Default is the literal "Open". The dossier counterpart at the end of the class refers back
    /// to this setting by its key.
    /// </summary>
    public static readonly DBAppSetting<string> ExternalDocumentLinkDocumentAccessCodeValue = new("ExternalDocumentLinkDocumentAccessCodeValue", "Open", "Determines the external id for the document access value which should be set on the parent dossier in order for documents to be visible.", 34, DBAppSettingGroupEnum.PublicF2Service);
    
    public static readonly DBAppSetting<string> PublicF2ServiceDossierApiURL = new("PublicF2ServiceDossierApiURL", "api/Dossier/?token=", "Determines the Dossier Api part of the URL defined in the PublicF2Service.\r\n\r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    public static readonly DBAppSetting<string> PublicF2ServiceDossierDocumentApiURL = new("PublicF2ServiceDossierDocumentApiURL", "api/DossierDocument/?token=", "Determines the Dossier document Api part of the URL defined in the PublicF2Service.\r\n\r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    public static readonly DBAppSetting<string> PublicF2ServiceApprovalProcessApiURL = new("PublicF2ServiceApprovalProcessApiURL", "api/ApprovalProcess/?token=", "Determines the Approval process Api part of the URL defined in the PublicF2Service.\r\n\r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    public static readonly DBAppSetting<string> ExternalDossierLinkTokenSecret = new("ExternalDossierLinkTokenSecret", null, "Sets the token secret, which much match the equivalent one from the recipient service, when left to the default value ('NULL') the link will not be created.\r\n      \r\nWarning: old URLs will become invalid when changed.", 33, DBAppSettingGroupEnum.PublicF2Service);
    
    /// <summary>
    /// This is the only setting that passes DBAppSettingFlagEnum.Path. Its default starts with a
    /// $F2TemplateDir$ token followed by a subfolder name.
    /// </summary>
    public static readonly DBAppSetting<string> TemplatesDir = new("PublicF2ServiceTemplatesDir",
        @"$F2TemplateDir$\PublicF2ServiceTemplates", "Directory for PublicF2Service templates.", 34, DBAppSettingGroupEnum.PublicF2Service, DBAppSettingFlagEnum.Path);

    /// <summary>
    /// The default is not a literal value. It is the key of the document access code setting above,
    /// wrapped in dollar signs.
    /// </summary>
    public static readonly DBAppSetting<string> ExternalDossierLinkDocumentAccessCodeValue = new("ExternalDossierLinkDocumentAccessCodeValue", "$ExternalDocumentLinkDocumentAccessCodeValue$", "Determines the external id for the document access value which should be set on the dossier in order for it to be visible.", 34, DBAppSettingGroupEnum.PublicF2Service);

}
