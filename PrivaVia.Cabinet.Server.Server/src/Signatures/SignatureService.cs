/*
 * Manages each user's email signatures and their images: creating, updating, renaming, deleting
 * and choosing defaults. It also builds signature HTML for the editor and the body of a new
 * dossier mail. Signature lookups use the current user's id, which is captured from the container
 * when the service is built. Most changing calls end with FetchAndAddBaseResult, which reloads the
 * user's signature list and rebuilds the new-mail body, so each result reflects the change just
 * made. All HTML sent out passes through HandleHtmlTemplateBetaSwitch, and its final fix-up
 * depends on the user's Edge editor setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Drawing;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Signatures;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Signatures
{
    public class SignatureService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SignatureService));
        /// <summary>
        /// Localizing formatter for the user-facing exception messages, so calls read as _("text
        /// {0}", arg).
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        protected ICurrentUserInformation CurrentUserInformation { get; set; }
        protected SignatureHandler SignatureHandler { get; set; }
        protected SignatureImageHandler SignatureImageHandler { get; set; }
        /// <summary>
        /// Resolved on every read, so the Edge editor setting is checked each time HTML is
        /// finished, not once per service instance.
        /// </summary>
        private bool ForEdgeEditor => ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser().UseEdgeEditor;

        private static string _signatureDirectory;
        /// <summary>
        /// Maps the default templates directory against the base directory on first read. The
        /// result is cached in a static field shared by all instances.
        /// </summary>
        public static string SignatureDirectory
        {
            get
            {
                if (_signatureDirectory == null)
                {
                    var p = SignatureAppSettings.DefaultSignatureTemplatesDir;
                    _signatureDirectory = FileUtils.MapPathToBaseDir(p, null, "");
                }
                return _signatureDirectory;
            }
        }

        /// <summary>
        /// The user context is captured here, so an instance works for the user whose request
        /// created it. The handlers are plain new instances.
        /// </summary>
        public SignatureService()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            SignatureHandler = new SignatureHandler();
            SignatureImageHandler = new SignatureImageHandler();
        }

        public SignatureDTO AddSignatureToDossier(AddSignatureToDossierArgument args)
        {
            // The lookup is limited to the current user's signatures, so another user's id counts
            // as not found.
            var signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id);
            if (signature == null)
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' not found.",args.Id));
            var images = SignatureImageHandler.GetImages(signature.Id);
            foreach (var image in images)
            {
                var imageType = Drawing.ImageUtil.SupportedFileExtensionToImageFormat(Path.GetExtension(image.FileName));
                if (imageType != null && !args.ForceAttachedImages)
                {
                    // The file name is escaped, so it is matched literally. The data URI subtype
                    // is the lower-cased format name, e.g. "png".
                    signature.Html = Regex.Replace(signature.Html, $@"Images/{Regex.Escape(image.FileName)}", $@"data:image/{imageType.ToString().ToLower()};base64,{Convert.ToBase64String(image.Content)}");
                }
                else if( args.DossierId > 0)
                {
                    // ContentId is the image content id followed directly by its MD5 value, with
                    // no separator. The cid: link written below reads doc.ContentId, so the link
                    // and the document always match.
                    var doc = new Document
                    {
                        Title = FileUtils.StripInvalidFileNameCharacters(image.FileName),
                        Name = Path.GetFileNameWithoutExtension(image.FileName),
                        ContentId = image.ContentId+image.MD5,
                        ContentDisposition = "inline;",
                        FiledDate = DateTime.Now,
                        AuthorDate = DateTime.Now,
                        FiledBy = CurrentUserInformation.CurrentUserInfo.StaffId,
                        AuthorTxt = CurrentUserInformation.CurrentUserInfo.Username,
                        Version = 1,
                    };
                    DocHandler.CreateDocument(doc,image.Content, image.MD5, args.DossierId, CurrentUserInformation.CurrentUserInfo);
                    // Unlike the data URI branch, this match ignores case, so "images/Logo.png" is
                    // also replaced.
                    signature.Html = Regex.Replace(signature.Html, string.Format(@"Images/{0}", Regex.Escape(image.FileName)), string.Format(@"cid:{0}", doc.ContentId), RegexOptions.IgnoreCase);
                }
            }
            // The images argument is null, so the DTO has the rewritten HTML and an empty image
            // list.
            return ConvertSignatureToDto(signature,null,true);
        }

        /// <summary>
        /// Images are deleted only when the signature is found for the current user. The signature
        /// delete call still runs with the user id and the id either way.
        /// </summary>
        public DeleteSignatureResult DeleteSignature(DeleteSignatureArgument args)
        {
            var res = new DeleteSignatureResult();
            var signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id);
            if (signature != null)
                SignatureImageHandler.DeleteImages(args.Id); 
            SignatureHandler.Delete(CurrentUserInformation.CurrentUserId, args.Id);
            FetchAndAddBaseResult(res);
            return res;
        }

        /// <summary>
        /// CreateSignature throws before anything is written when the title or the signature type
        /// is already taken, so no refreshed result is built in that case.
        /// </summary>
        public CreateSignatureResult CreateSignatureAndFetchResults(CreateSignatureArgument args)
        {
            var res = new CreateSignatureResult();
            CreateSignature(args);
            FetchAndAddBaseResult(res);
            return res;
        }

        /// <summary>
        /// Two checks run in order: first the title among the user's signatures, then the user id
        /// with the signature type, which reports an existing default. The signature row is stored
        /// first so that each image can point to its new Id.
        /// </summary>
        public Signature CreateSignature(CreateSignatureArgument args)
        {
            if (SignatureHandler.SignatereExist(args.Title,CurrentUserInformation.CurrentUserId))
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' already exists.",args.Title));
            if(SignatureHandler.SignatereExist(CurrentUserInformation.CurrentUserId,args.SignatureType))
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Default signature already exist"));

            var signature = new Signature
                                {
                                    Html = args.Content,
                                    UserId = CurrentUserInformation.CurrentUserId,
                                    Title = args.Title,
                                    SignatureType = args.SignatureType
                                };
            // Reassigned to the handler's return value, so signature.Id below is the stored row's
            // id.
            signature = SignatureHandler.CreateSignature(signature);

            // args.Images must not be null, because Select would throw. An empty list adds no
            // images. MD5 is not set on these images.
            SignatureImageHandler.AddImages(args.Images.Select(i => new SignaturImage
                {
                    Content = i.Content,
                    FileName = i.FileName,
                    ContentId = i.ContentId,
                    SignatureId = signature.Id
                }).ToList());
            return signature;
        }

        /// <summary>
        /// Builds a new signature from the template file. The user's merge data is merged into the
        /// template HTML, the template's non-inlined images are carried over, and the result is
        /// saved with SignatureType None. The title is checked here and again inside
        /// CreateSignature.
        /// </summary>
        public AddSignatureResult AddSignature(AddSignatureArgument args)
        {
            if (SignatureHandler.SignatereExist(args.Title, CurrentUserInformation.CurrentUserId))
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' already exists.",args.Title));

            var res = new AddSignatureResult();
            var dt = GetSignatureTemplate();
            // Merge values come from one database row for the current staff member and
            // organization (see GetMergeData).
            var props = GetMergeData();
            var html = TextMerge.Merge(dt.Content, props);

            var arg = new CreateSignatureArgument
                {
                    Content = html,
                    Images = dt.Images.Select(i => new SignatureImageArgument
                        {
                            Content = i.Data,
                            ContentId = i.ContentId,
                            FileName = i.FileName
                        }).ToList(),
                    SignatureType = SignatureTypes.None,
                    Title = args.Title
                };

            // Only the new id is needed, so the DTO is built without HTML.
            res.NewSignatureId = ConvertSignatureToDto(CreateSignature(arg), null, false).Id.Value;

            FetchAndAddBaseResult(res);
            return res;
        }

        /// <summary>
        /// The title check uses the overload that also takes the id, so a signature may keep its
        /// own title. The row is replaced, then all images are replaced: the old ones are deleted
        /// before the new list is added, so an empty Images list leaves the signature with no
        /// images.
        /// </summary>
        public UpdateSignatureResult UpdateSignature(UpdateSignatureArgument args)
        {
            if (SignatureHandler.SignatereExist(args.Title, args.Id, CurrentUserInformation.CurrentUserId))
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' already exists.",args.Title));
            var res = new UpdateSignatureResult();
            Signature original = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id);
            if (original == null)
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' not found.", args.Id));
            // SignatureType is copied from the stored row, so an update never changes which
            // defaults this signature holds.
            var signature = new Signature
                                {
                                    Id = args.Id,
                                    Html = args.Content,
                                    UserId = CurrentUserInformation.CurrentUserId,
                                    Title = args.Title,
									SignatureType = original.SignatureType
                                };
            SignatureHandler.UpdateSignature(signature);
            SignatureImageHandler.DeleteImages(args.Id);
            SignatureImageHandler.AddImages(args.Images.Select(i => new SignaturImage
                {
                    Content = i.Content,
                    FileName = i.FileName,
                    ContentId = i.ContentId,
                    SignatureId = signature.Id
                }).ToList());
            FetchAndAddBaseResult(res);
            return res;
        }

        public RenameSignatureResult RenameSignature(RenameSignatureArgument args)
        {
            if (SignatureHandler.SignatereExist(args.Title, args.Id, CurrentUserInformation.CurrentUserId))
                throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' already exists.",args.Title));
            var res = new RenameSignatureResult();
            // The full row is loaded so that every field except Title is written back as stored.
            var signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id);            
            signature.Title = args.Title;
            SignatureHandler.UpdateSignature(signature);
            FetchAndAddBaseResult(res);
            return res;
        }

        /// <summary>
        /// Signature types are handled as bit flags. Setting a type moves it: the flag is cleared
        /// from the signature currently found for that type and OR-ed into the chosen one. Example:
        /// a holder with A|B that loses A keeps B; a holder with only A drops to 0 and is saved as
        /// None. When NewValue is None, OldValue's flag is cleared from the chosen signature
        /// instead. Nothing changes when the id is not found for this user.
        /// </summary>
        public SetDefaultSignatureResult SetDefaultSignature(SetDefaultSignatureArgument args)
        {
            var res = new SetDefaultSignatureResult();
            var signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id);
            if (signature != null && args.NewValue != SignatureTypes.None)
            {
                var tempSignature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.NewValue);
                if (tempSignature != null)
                {
                    tempSignature.SignatureType &= ~args.NewValue;
                    if (tempSignature.SignatureType == 0)
                        tempSignature.SignatureType = SignatureTypes.None;
                    SignatureHandler.UpdateSignature(tempSignature);
                }
                signature.SignatureType |= args.NewValue;
                // The None flag is cleared from the chosen signature once a real type has been
                // added.
                if (signature.SignatureType.HasFlag(SignatureTypes.None))
                    signature.SignatureType &= ~SignatureTypes.None;
                SignatureHandler.UpdateSignature(signature);
            }
            else if( signature != null && args.NewValue == SignatureTypes.None)
            {
                // Unlike the branch above, a result of 0 here is saved as it is and not turned
                // into None.
                signature.SignatureType &= ~args.OldValue;
                SignatureHandler.UpdateSignature(signature);
            }
            FetchAndAddBaseResult(res);
            return res;
        }

        /// <summary>
        /// Reads one row that joins the current staff member's employee, membership, trust code,
        /// organization, parent organization and UserDetails data for the user's current
        /// organization. The row is returned as a hashtable for TextMerge. Because all joins are
        /// inner joins, a missing parent organization or UserDetails row gives no row, and Rows[0]
        /// then throws. OrganizationId.Value throws when the user has no organization.
        /// </summary>
        public Hashtable GetMergeData()
        {
            var dbHandler = new DBHandler();
            var queryString = @"
                      select top 1
                          Membership.StaffId,
                          Employees.name,
                          TrustCode.trustCode,
                          TrustCode.trustName,
                          o1.organizationId,
                          o1.docTitle as organizationTitle,
                          o1.initials as organizationInitials,
                          o1.organizationEMail,
                          o1.organizationAddress1,
                          o1.organizationAddress2,
                          o1.organizationPostalCode,
                          o1.organizationCity,
                          o1.organizationPhone,
                          o1.organizationMobilePhone,
                          o1.organizationTelefax,
                          o1.organizationWeb,
                          o1.organizationCountryCode,
                          o1.organizationLocal,
                          o1.organizationType,
                          o2.docTitle as parentOrganizationTitle,
                          dbo.GetOrganizationPartyAuthorityId(o1.organizationId) as authorityId,
                          ud.*    
                      from 
                          Employees 
                          join Membership on Employees.Staffid = Membership.StaffId
                          join trustcode on Membership.trustcode = TrustCode.trustCode 
                          join Organization o1 on o1.organizationId = orgId 
                          join Organization o2 on o2.organizationId = o1.organizationParentOrgId 
                          join UserDetails ud on ud.StaffId = Employees.StaffId
                      where MemberShip.StaffId = @staffId
                        and o1.organizationId = @organizationId";


            // Staff and organization ids are passed as SQL parameters, not written into the query
            // text.
            SqlCommand dbCommand = dbHandler.BuildCommand(queryString);
            dbCommand.Parameters.AddWithValue("@staffId",
                                                CurrentUserInformation.CurrentUserInfo.StaffId);
            dbCommand.Parameters.AddWithValue("@organizationId",
                                                CurrentUserInformation.CurrentUserInfo.OrganizationId.Value);

            var dtQueryResult =
                dbHandler.SqlQuery(dbCommand).Tables[0];
            return PrivaVia.Database.Utility.copyDataRowToHashtable(dtQueryResult.Rows[0]);
        }

        /// <summary>
        /// When an Id is given, the lookup is by id and throws if nothing is found; the result
        /// carries HTML and images. Otherwise the lookup is by SignatureType and returns null if
        /// nothing matches; that DTO carries neither HTML nor images, so callers such as
        /// GetNewMailContentForCurrentUser load the content again by id.
        /// </summary>
        public SignatureDTO GetSignature(GetSignatureArgument args)
        {
            Signature signature = null;
            if (args.Id.HasValue)
            {
                signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.Id.Value);
                if (signature == null)
                    throw new PrivaVia.ErrorHandling.NonCriticalServerException(_("Signature '{0}' not found.", args.Id));
            }
            else if( args.SignatureType != SignatureTypes.None)
            {
                signature = SignatureHandler.GetSignature(CurrentUserInformation.CurrentUserId, args.SignatureType.Value);
            }
            if (signature == null)
                return null;
            var images = SignatureImageHandler.GetImages(signature.Id);
            if (args.Id.HasValue)
            {
                return ConvertSignatureToDto(signature, images, true);
            }
            else
            {
                return ConvertSignatureToDto(signature, null, false);
            }
        }

        public SignatureDTO GetSignatureTemplate()
        {
            try
            {
                var dirInfo = Path.GetFileName(SignatureDirectory);
                var baseUri = "file://" + Path.GetFullPath(SignatureDirectory);
                // The file name is joined with a backslash, so the path assumes Windows
                // separators.
                var template = File.ReadAllText(SignatureDirectory + "\\Signature.html", Encoding.UTF8);

                //Insert base uri to images
                var regex = new Regex(@"""(Images/[^""]+)""");
                template = regex.Replace(template, @"""" + baseUri + @"/$1""");
                //Convert Images to datauri
                var images = new List<SignaturImageDTO>();
                var regex2 = new
                                 Regex("<img(?<attributes>[^<]*?)src\\s*=\"(?<src>[^>]*?)\"",
                                       RegexOptions.IgnoreCase);
                var matches = regex2.Matches(template);
                var imgToReplace = new List<Tuple<ImageFormat, string, string>>();
                foreach (Match m in matches)
                {
                    var src = m.Groups["src"].Value;
                    if (File.Exists(src.Replace("file://", "")))
                    {
                        var info = new FileInfo(src.Replace("file://", ""));
                        var img = File.ReadAllBytes(info.FullName);
                        var imageType = Drawing.ImageUtil.SupportedFileExtensionToImageFormat(info.Extension);
                        if( imageType != null)
                            imgToReplace.Add(new Tuple<ImageFormat, string, string>(imageType, m.Value.Replace(baseUri + "/", ""), Convert.ToBase64String(img)));
                        else
                        {
                            // Example: "logo.xyz" has no supported format, so it is returned with
                            // FileName "logo.xyz" and ContentId "logo".
                            var signaturImage = new SignaturImageDTO
                                {
                                    FileName = Path.GetFileName(src),
                                    Data = img,
                                    ContentId = Path.GetFileNameWithoutExtension(src)
                                };
                            images.Add(signaturImage);
                        }
                    }
                }

                template = File.ReadAllText(SignatureDirectory + "\\Signature.html", Encoding.UTF8);
                foreach (var i in imgToReplace)
                {
                    // The whole matched tag start is replaced. Attributes written before src are
                    // dropped, and a space follows "base64,". For example, <img alt="x"
                    // src="Images/a.png" becomes <img src="data:image/png;base64, ...".
                    template = template.Replace(i.Item2, @"<img src=""data:image/" + i.Item1.ToString().ToLower() + @";base64, " + i.Item3 + @"""");                    
                }
                template = HandleHtmlTemplateBetaSwitch(template);

                return new SignatureDTO { Title = dirInfo, Content = template, BaseUri = baseUri, Images = images };
            }
            catch (IOException)
            {
                throw new ArgumentException("Error reading signature template");
            }
        }

        public GetSignaturesAndNewMailContentForCurrentUserResult GetSignaturesAndNewMailContentForCurrentUser()
        {
            var res = new GetSignaturesAndNewMailContentForCurrentUserResult();
            res.Signatures = GetMySignatures();
            res.MailContent = GetNewMailContentForCurrentUser();
            return res;
        }

        /// <summary>
        /// Fills the dossier document template with the user's NewDossier signature.
        /// AddSignatureToDossier runs with DossierId 0, so supported images become data URIs and
        /// nothing is stored. Every "&lt;!--signature--&gt;" marker gets the signature's body
        /// content; with no signature, the markers are removed.
        /// </summary>
        public string GetNewMailContentForCurrentUser()
        {
            var htmlHandler = new F2HtmlTemplateHandler(null);
            var dossierDocumentContent = htmlHandler.GetDossierDocumentContent();
            var editorStyleTemplate = F2HtmlTemplateHandler.GetEditorStyleTemplate();            
            dossierDocumentContent = HtmlUtil.FixHtmlAndAddHtmlPrefix(dossierDocumentContent, true, string.Empty, editorStyleTemplate);

            // A second service instance is created; it resolves the current user context again.
            var _signatureService = new SignatureService();
            SignatureDTO signature = null;
            try
            {
                signature = _signatureService.GetSignature(new GetSignatureArgument(SignatureTypes.NewDossier));    
            }
            catch (NonCriticalServerException)
            {
                logger.InfoFormat("Signature not found for new dossier");
            }
            if (signature != null)
            {
                SignatureDTO newSignature = _signatureService.AddSignatureToDossier(new AddSignatureToDossierArgument
                    {
                        DossierId = 0,
                        Id = signature.Id.Value
                    });

                dossierDocumentContent = dossierDocumentContent.Replace("<!--signature-->",
                        HtmlTagCleaner.ExtractTagContent("body", newSignature.Content));
            }
            else
                dossierDocumentContent = dossierDocumentContent.Replace("<!--signature-->", "");
            return dossierDocumentContent;
            
        }

        /// <summary>
        /// The default includeHtmlContent is true, so each signature's HTML goes through the
        /// template and editor fix-up. Images are not loaded.
        /// </summary>
        public List<SignatureDTO> GetMySignatures()
        {
            return SignatureHandler.GetSignatures(CurrentUserInformation.CurrentUserId).Select(s => ConvertSignatureToDto(s, null)).ToList();
        }

        /// <summary>
        /// Image DTOs copy only Data and FileName; ContentId is not carried over. dto.Images is
        /// always a list, and it is empty when images is null.
        /// </summary>
        private SignatureDTO ConvertSignatureToDto(Signature signature, List<SignaturImage> images, bool includeHtmlContent = true)
        {
            var dto = new SignatureDTO();
            if (includeHtmlContent)
            {
                dto.Content = HandleHtmlTemplateBetaSwitch(signature.Html);
                
            }
            dto.Id = signature.Id;
            dto.Title = signature.Title;
            dto.SignatureType = signature.SignatureType;
            dto.HasImages = signature.HasImages;
            dto.Images = new List<SignaturImageDTO>();
            if (images != null)
            {
                foreach (var i in images)
                    dto.Images.Add(new SignaturImageDTO { Data = i.Content, FileName = i.FileName });
            }
            return dto;
        }

        /// <summary>
        /// Called after writes so the returned list and mail body reflect them. Rebuilding the mail
        /// body loads the NewDossier signature again on every call.
        /// </summary>
        private void FetchAndAddBaseResult(BaseSignatureResult result)
        {
            result.Signatures = GetMySignatures();
            result.MailContent = GetNewMailContentForCurrentUser();
        }

        /// <summary>
        /// The beta template switch is applied first. The Edge editor then gets only the HTML fix;
        /// other editors also get the HTML prefix with the editor style template.
        /// </summary>
        string HandleHtmlTemplateBetaSwitch(string html)
        {
            html = F2HtmlTemplateHandler.HandleHtmlTemplateBetaSwitch(html);
            if (ForEdgeEditor)
            {
                return HtmlUtil.FixHtml(html, true);
            }
            else
            {
                var editorStyleTemplate = F2HtmlTemplateHandler.GetEditorStyleTemplate();
                return HtmlUtil.FixHtmlAndAddHtmlPrefix(html, true, string.Empty, editorStyleTemplate);
            }
        }
    }
}
