/*
 * Serves party pictures: it checks whether the current user may edit the party, stores uploaded
 * pictures as documents, and builds resized copies on demand. PartyPictureHandler rows link a
 * party to the node of its original picture (size null) and to one node per resized size, so each
 * size is generated once and then reused. An upload versions or replaces the original and then
 * deletes every resized copy, so the next request for a size rebuilds it from the new image. Sizes
 * are checked against the configured supported sizes before any lookup.
 */
using PrivaVia.Database;
using PrivaVia.Drawing;
using PrivaVia.ErrorHandling;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.PartyPictures;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Party.PartyPicture {
    public class PartyPictureService {
        private static LocalizeFormatDelegate _;

        private readonly ILog Logger;

        /// <summary>
        /// Resolved once in the constructor from the current-user service. It is used for privilege
        /// checks and as the user on every document create, version and delete call.
        /// </summary>
        private EsdhUserInfo CurrentUser;

        private PartyPictureHandler PartyPictureHandler;

        private RolePrivilegeHandler PrivilegeHandler;

        private PartyPictureEventLogHandler PartyPictureEventLogHandler;

        static PartyPictureService() {
            _ = FileLocalizer.Default.Localize;
        }

        /// <summary>
        /// Every helper is built from the user resolved here, so an instance acts for the user who
        /// was current when it was constructed.
        /// </summary>
        public PartyPictureService() {
            CurrentUser = Castle.ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            PartyPictureHandler = new PartyPictureHandler(CurrentUser);
            PrivilegeHandler = new RolePrivilegeHandler(CurrentUser);
            PartyPictureEventLogHandler = new PartyPictureEventLogHandler();
            Logger = LogManager.GetLogger(typeof(PartyPictureService));
        }

        /// <summary>
        /// Access is checked first. Without a FileGuid the call changes nothing. After the original
        /// is stored, the resized copies made from the previous image are deleted.
        /// DeletePartyPictures checks access again, and it always finds at least the original row
        /// just written.
        /// </summary>
        public void SavePartyPicture(SavePartyPictureArgs args) {
            ValidateAccess(args.DocId);
            var existingPicture = PartyPictureHandler.GetExistingDocumentNodeId(args.DocId, null);
            if(args.FileGuid != null) {
                //Create a new picture
                CreateOrUpdateDocumentFromUser(args, existingPicture);
                //Delete resized picture, if some exists
                DeletePartyPictures(args.DocId, onlyResizedPictures: true);

                PartyPictureEventLogHandler.CreateLogEntry(args.DocId);
            }
        }

        /// <summary>
        /// Pre-generates the requested size for each party. With fetchContent false, sizes that
        /// already exist are not loaded; only missing ones are created. Always returns true.
        /// </summary>
        public bool CreatePartyPictureSizes(PartyPictureSizesArgs args) {
            foreach(var docId in args.DocIds)
                GetPartyPicture(new GetPartyPictureArgs { DocId = docId, Size = args.Size }, fetchContent: false);
            return true;
        }

        /// <summary>
        /// Each docId maps to that party's bytes at the requested size. The value is null when the
        /// party has no original picture.
        /// </summary>
        public PartyPicturesDTO GetPartyPictures(PartyPictureSizesArgs args) {
            var result = new PartyPicturesDTO();
            foreach(var docId in args.DocIds) {
                var partyPicture = GetPartyPicture(new GetPartyPictureArgs { DocId = docId, Size = args.Size }, fetchContent:true);
                result.PartyPictures[docId] = partyPicture;
            }
            return result;
        }

        public byte[] GetPartyPicture(GetPartyPictureArgs args, bool fetchContent = true) {
            Document pictureDoc;
            return GetPartyPicture(args, out pictureDoc, fetchContent);
        }

        /// <summary>
        /// Three cases. A row for this size exists: its content is loaded only when fetchContent is
        /// true. No row and no size: null. No row with a size: the original is resized, stored with
        /// that size, and its bytes are returned even when fetchContent is false. For example, a
        /// request for size 64 when only the original exists resizes it into a 64×64 box and saves
        /// a Size 64 row, so the next call takes the first case.
        /// </summary>
        public byte[] GetPartyPicture(GetPartyPictureArgs args, out Document pictureDoc, bool fetchContent = true) {
            pictureDoc = null;
            // An unsupported size throws before any lookup or resize takes place.
            ValidateSize(args.Size);
            byte[] resizedContent = null;
            var existingPictureNode = PartyPictureHandler.GetExistingDocumentNodeId(args.DocId, args.Size);
            if(!existingPictureNode.HasValue) {
                if(!args.Size.HasValue)
                    return null;

                var originalPartyPictureNode = PartyPictureHandler.GetExistingDocumentNodeId(args.DocId, null);
                if(!originalPartyPictureNode.HasValue) {
                    return null;
                }

                // If the original node has no document info, nothing is resized and null is
                // returned.
                pictureDoc = GetLatestDocumentInfo(originalPartyPictureNode.Value);
                if(pictureDoc != null) {
                    //If there was no resized picture, get the original one and resize it
                    var originalContent = DocHandler.GetDocumentContent(pictureDoc.DocumentId, new DBHandler());

                    using(var ms = new MemoryStream(originalContent)) {
                        var img = Image.FromStream(ms);

                        // The same value bounds both width and height, and the aspect ratio is
                        // kept.
                        resizedContent = ImageUtil.ResizeKeepAspect(img, pictureDoc.FileExtension, args.Size.Value, args.Size.Value);
                    }
                    //Save the resized picture in the db
                    CreateDocumentInDB(pictureDoc, resizedContent, args.DocId, args.Size, Document.ContentMd5(resizedContent));
                }
            }
            else if(fetchContent) {
                //In this case, there was a resized picture. Load it from the db.
                pictureDoc = GetLatestDocumentInfo(existingPictureNode.Value);
                // A row can exist without document info; null is then returned.
                if(pictureDoc != null)
                    resizedContent = DocHandler.GetDocumentContent(pictureDoc.DocumentId, new DBHandler());
            }

            return resizedContent;
        }

        /// <summary>
        /// Returns only the original picture's document info. No access check is made and resized
        /// copies are ignored.
        /// </summary>
        public Document GetPictureInfo(GetPartyPictureArgs args) {
            var pictureNodeId = PartyPictureHandler.GetExistingDocumentNodeId(args.DocId, null);
            if(pictureNodeId.HasValue) {
                return GetLatestDocumentInfo(pictureNodeId.Value);
            }

            return null;
        }

        /// <summary>
        /// Uses the default flags: the original and every resized copy are removed, after a full
        /// access check.
        /// </summary>
        public DeletePartyPicturesResult DeletePartyPictures(DeletePartyPicturesArgs args) {
            return new DeletePartyPicturesResult(DeletePartyPictures(args.DocId));
        }

        /// <summary>
        /// Returns normally when the user may edit the party's picture, and throws otherwise.
        /// </summary>
        public void CanEditPartyPicture(CanEditPartyPictureArgs args) {
            ValidateAccess(args.PartyDocId);
        }

        /// <summary>
        /// Organizations are checked by kind, in order: distribution list, external party, team,
        /// access group, then any other organization. The skip flag only bypasses the
        /// distribution-list privilege. A user party may always edit its own picture. Otherwise a
        /// dialog tab that shows the picture must evaluate as editable for this party. Any other
        /// party is denied.
        /// </summary>
        private void ValidateAccess(int partyDocId, bool skipCanUserEditPartyCheck = false) {
            //Check if user can edit this party
            var party = EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId, null, CurrentUser);
            if(party.IsOrganization) {
                if(party.IsDistributionList) {
                    if(!skipCanUserEditPartyCheck && !CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.DistributionListEditor))
                        throw new MissingPrivilegeException(_("You need the DistributionListEditor privilege in order to change a distribution list"), missingPrivilege: RolePrivilege.PrivilegeTypeType.DistributionListEditor);
                }
                else if(party.IsExternal) {
                    // External parties defer entirely to the party registry's own edit check.
                    if(!EsdhPartyHandler.CanUserEditParty(partyDocId, CurrentUser))
                        throw new AccessDeniedException(_("You do not have permission to alter the party."));
                }
                else if(party.IsTeam) {
                    var teamHandler = new Cabinet.Server.Server.Teams.TeamHandler();
                    // Either being the team's administrator or holding TeamCreator is enough.
                    if(!teamHandler.CurrentUserIsTeamAdmin(party.DocId.Value) &&
                        !CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.TeamCreator))
                        throw new AccessDeniedException(_("You need to be Team administrator for the team in order to change it"));
                }
                else if(party.IsAccessGroup) {
                    if(!CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator))
                        throw new MissingPrivilegeException(_("You need the Security group administrator privilege in order to change security groups"), missingPrivilege: RolePrivilege.PrivilegeTypeType.SecurityGroupAdministrator);
                }
                else {
                    if(!CurrentUser.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.OrganizationAdministrator))
                        throw new MissingPrivilegeException(_("You need the Organization administrator privilege in order to change an organization"), missingPrivilege: RolePrivilege.PrivilegeTypeType.OrganizationAdministrator);
                }
            }
            else if(party.MembershipId != null) {
                //This is a partyType user
                if(UserHandler.GetUserId(CurrentUser.StaffId) == partyDocId)
                    //You can always edit your own picture
                    return;

                var partyPropertiesService = new Cabinet.Server.Server.PartyProperties.PartyPropertiesService();

                //Check if you can edit any of the party picture tabs
                var partyPictureTabs = new Cabinet.Server.Server.PartyProperties.Parsing.PartyDialogsParser()
                    .GetPartyDialog(PartyPropertiesType.User).Tabs.Where(tab => tab.ShowPartyPicture);
                // The first tab whose editable expression gives true grants access; a null result
                // counts as false.
                foreach(var pictureTab in partyPictureTabs) {
                    bool canEditPartyPicture = partyPropertiesService.ParseAndEvaluateIsEditable(
                        PartyPropertiesType.User, pictureTab.IsPartyPictureEditable, Server.Parsing.ElementType.PartyPicture,
                        pictureTab.Title, partyDocId
                    ).Apply(result => result ?? false);
                    if(canEditPartyPicture)
                        return;
                }
                // Reached when no tab grants access, including when no user tab shows the picture
                // at all.
                throw new MissingPrivilegesException(_("You do not have sufficient privileges to alter the user properties."),
                    false, true, new List<RolePrivilege.PrivilegeTypeType> { RolePrivilege.PrivilegeTypeType.PartyEditor, RolePrivilege.PrivilegeTypeType.UserAdministrator }
                );
            }
            else
                throw new AccessDeniedException(
                    $"User with staffId: '{CurrentUser.StaffId}' does not have access to change party with docId: '{partyDocId}'",
                    "You do not have permission to alter the party.", true);
        }

        /// <summary>
        /// A null size means the original and is always accepted. Any other value must appear in
        /// SupportedPartyPictureSizes. For example, with supported sizes {64, 128}, a request for
        /// 100 throws.
        /// </summary>
        private void ValidateSize(int? size) {
            if(size.HasValue && !Array.Exists(PartyAppSettings.SupportedPartyPictureSizes.Value, s => s == size.Value))
                throw new UIApplicationException(
                    $"The size: '{size.Value}' is not supported in the SupportedPartyPictureSizes DBAppSetting"
                );
        }

        /// <summary>
        /// Reads the upload by FileGuid from the upload directory, validates it, and may downscale
        /// it. The result becomes a new version of the existing original or a new document.
        /// </summary>
        private void CreateOrUpdateDocumentFromUser(SavePartyPictureArgs args, long? existingDocumentNodeId) {
            var content = FileUtils.ReadUploadedContent(
                args.FileGuid,
                DocHandlerAppSettings.UploadDir.Value);

            // This can overwrite args.Md5Sum, so the later version or create call receives the
            // hash of the bytes actually stored.
            content = ValidateAndDownscaleLargeImage(content, args.DocumentExtension, args);

            if(existingDocumentNodeId.HasValue) {
                // Create a new version of the existing Document
                var doc = GetLatestDocumentInfo(existingDocumentNodeId.Value);
                if(doc != null) {
                    // Name, extension and version are updated on doc before the new version is
                    // created.
                    UpdateDocumentMetaData(doc, args.DocumentName, args.DocumentExtension);
                    DocHandler.CreateDocumentVersion(doc, content, args.Md5Sum, CurrentUser);
                    return;
                }
                //Document was not found, lets upload one.
            }
            //Create a new Document
            CreateUploadedDocumentInDB(args, content);
        }

        /// <summary>
        /// Fails without deleting anything when the party has no rows. Documents are deleted first
        /// and the table rows afterwards. With onlyResizedPictures, the original's document and row
        /// are kept.
        /// </summary>
        public CanResult DeletePartyPictures(int docId, bool onlyResizedPictures = false,
            bool skipCanUserEditPartyCheck = false) {
            ValidateAccess(docId, skipCanUserEditPartyCheck);
            var existingPictureNodes = PartyPictureHandler.ReadAllDocumentNodeIds(docId);
            if(existingPictureNodes.Count == 0)
                return CanResult.Failure(_("There was no party picture to delete."));

            foreach(var pictureNode in existingPictureNodes) {
                if(onlyResizedPictures && !pictureNode.Size.HasValue)
                    continue;
                DocHandler.DeleteDocument(pictureNode.DocumentNodeId, CurrentUser);
            }
            // Delete in PartyPictures table
            if(onlyResizedPictures)
                PartyPictureHandler.DeleteResizedPartyPictures(docId);
            else
                PartyPictureHandler.DeleteAllPartyPictures(docId);

            return CanResult.Success;
        }

        private void UpdateDocumentMetaData(Document doc, string name, string extension) {
            doc.Name = name;
            doc.Title = name;
            doc.FileExtension = extension;

            // The version number goes up by one and is cast back to short.
            doc.Version = (short)(doc.Version + 1);
        }

        /// <summary>
        /// Checks run in this order: square, at least SmallestAllowedSize, then downscaling when
        /// larger than MaxSize. For example, with a MaxSize of 512, a 1024×1024 upload is stored as
        /// 512×512 and its Md5 is recomputed.
        /// </summary>
        private byte[] ValidateAndDownscaleLargeImage(byte[] content, string fileExtension, SavePartyPictureArgs args) {
            using(var ms = new MemoryStream(content)) {
                var img = Image.FromStream(ms);

                if(img.Height != img.Width)
                    throw new UIApplicationException(_("The image must be a square, i.e. the width must match the height."));

                // Height alone is enough here because the square check above already holds.
                if(img.Height < PartyPictureSize.SmallestAllowedSize.Value)
                    throw new UIApplicationException(_("The image must be larger than {0} pixels (width and height).", PartyPictureSize.SmallestAllowedSize.Value));

                if(img.Height > PartyPictureSize.MaxSize.Value || img.Width > PartyPictureSize.MaxSize.Value) {
                    // The client's hash is compared with the uploaded bytes before they are
                    // replaced. After downscaling, the client's hash could no longer be checked
                    // against what is stored.
                    if(content != null && Document.ContentMd5(content) != args.Md5Sum)
                        // The content did not match the Md5 by the client, to prevent down saving content this will be stopped
                        throw new Exception("Md5 mismatch");

                    var downSaved = ImageUtil.ResizeKeepAspect(img, fileExtension, PartyPictureSize.MaxSize.Value, PartyPictureSize.MaxSize.Value);
                    args.Md5Sum = Document.ContentMd5(downSaved);
                    return downSaved;
                }
            }
            return content;
        }

        /// <summary>
        /// Builds a new document from an existing one's title and extension, not its content, and
        /// records a row for the given size. Null content returns without creating anything. A
        /// given md5Sum replaces the existing document's Md5.
        /// </summary>
        private void CreateDocumentInDB(Document existingDoc, byte[] content, int docId, int? size = null,
            string md5Sum = null) {
            if(content == null)
                return;

            var doc = CreateDocument(existingDoc.Title, existingDoc.FileExtension);

            var docMd5Sum = existingDoc.Md5;
            if(md5Sum != null)
                docMd5Sum = md5Sum;

            //Get the parent node for all the Document related to PartyPictures
            var parentNodeId = PartyPictureHandler.GetParentNodeForPartyPictures();
            var nodeId = DocHandler.CreateDocument(doc, content, docMd5Sum, parentNodeId, CurrentUser);
            PartyPictureHandler.SavePartyPicture(docId, nodeId, size);
        }

        /// <summary>
        /// This method should not be used when resizing existing document on the fly(we dont update update the existing document in that case).
        /// It should be used when the user have uploaded a document himself.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="uploadedContent">This must never be null</param>
        private void CreateUploadedDocumentInDB(SavePartyPictureArgs args, byte[] uploadedContent) {
            // Always records the row with a null Size, so the upload becomes the party's original
            // picture.
            var doc = CreateDocument(args.DocumentName, args.DocumentExtension);
            
            //Get the parent node for all the Document related to PartyPictures
            var parentNodeId = PartyPictureHandler.GetParentNodeForPartyPictures();
            var nodeId = DocHandler.CreateDocument(doc, uploadedContent, args.Md5Sum, parentNodeId, CurrentUser);

            PartyPictureHandler.SavePartyPicture(args.DocId, nodeId, null);
        }

        /// <summary>
        /// Name and Title both receive docName, and AuthorDate uses local time.
        /// </summary>
        private Document CreateDocument(string docName, string docExtension) {
            return new Document(CurrentUser.Login, CurrentUser.StaffId) {
                Name = docName,
                Title = docName,
                FileExtension = docExtension,
                AuthorDate = DateTime.Now,
            };
        }

        /// <summary>
        /// Every document lookup in this class goes through here, and callers treat a null result
        /// as no picture.
        /// </summary>
        private Document GetLatestDocumentInfo(long documentNodeId) {
            return DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUser);
        }
    }
}
