using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.NodeChanged;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.StringUtility;
using Utility = PrivaVia.StringUtility.Utility;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{/// <summary>
 /// Full F2 dosssier class
 /// </summary>
    public partial class F2Dossier
    {

        #region Public Helper classes

        /// <summary>
        /// Last-update info plus a user name that callers fill in. The copy constructor leaves
        /// LastUpdatedByUserName null.
        /// </summary>
        public class LastUpdatedByInfoWithUserName : LastUpdatedByInfo
        {
            public string LastUpdatedByUserName;

            public LastUpdatedByInfoWithUserName()
            {
            }

            public LastUpdatedByInfoWithUserName(LastUpdatedByInfo lastUpdated)
            {
                // Only the three base fields are copied here.
                DossierLastUpdated = lastUpdated.DossierLastUpdated;
                LastUpdateById = lastUpdated.LastUpdateById;
                ParentId = lastUpdated.ParentId;
            }
        }

        /// <summary>
        /// Public fields rather than properties. Reflection or serialization that looks only at
        /// properties will not see them.
        /// </summary>
        public class LastUpdatedByInfo
        {
            public DateTime? DossierLastUpdated;
            public int? LastUpdateById;
            public long? ParentId;
        }

        /// <summary>
        /// A combined snapshot of last-updated and last-modified times for the dossier, its
        /// document and the relevant case fields.
        /// </summary>
        public class LastUpdatedInfo
        {
            public DateTime? DossierLastUpdated { get; set; }
            public DateTime? DossierLastModified { get; set; }
            public DateTime? DossierDocumentLastUpdated { get; set; }
            public NodeChangedInfoDTO DossierRelevantCaseFieldsLastUpdated { get; set; }
            public string DossierDocumentLastUpdatedBy { get; set; }
        }

        /// <summary>
        /// The dossier's modification time along with per-chat update info.
        /// </summary>
        public class LastUpdatedChatInfo
        {
            public DateTime? DossierLastModified;
            public List<ChatLastUpdatedInfo> ChatLastUpdatedInfo;
        }

        /// <summary>
        /// A version entry with version information
        /// </summary>
        [Serializable]
        public class VersionEntry
        {
            #region Constructors

            public VersionEntry()
            {
            }

            public VersionEntry(long nodeId, int versionNumber, bool activeVersion, int numberOfVersions, DateTime createdDate)
            {
                this.NodeId = nodeId;
                this.VersionNumber = versionNumber;
                this.ActiveVersion = activeVersion;
                this.NumberOfVersions = numberOfVersions;
                this.CreatedDate = createdDate;
            }

            #endregion

            #region Public properties

            /// <summary>
            /// NodeId of dossier
            /// </summary>
            public long NodeId { get; set; }

            /// <summary>
            /// VersionNumber of dossier
            /// </summary>
            public int VersionNumber { get; set; }

            /// <summary>
            /// Is this version the active version
            /// </summary>
            public bool ActiveVersion { get; set; }

            /// <summary>
            /// How many versions does this dossier have (total amount of versions for the active dossier)
            /// </summary>
            public int NumberOfVersions { get; set; }

            /// <summary>
            /// Date that the version was createds
            /// </summary>
            public DateTime CreatedDate { get; set; }

            #endregion

            /// <summary>
            /// Two entries are equal when NodeId, VersionNumber and CreatedDate all match.
            /// ActiveVersion and NumberOfVersions are ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                VersionEntry check = obj as VersionEntry;
                if (check != null)
                {
                    if (check.NodeId == NodeId && check.VersionNumber == VersionNumber && check.CreatedDate == CreatedDate)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// The hash leaves out CreatedDate, which is compatible with Equals, since equal
            /// entries still hash alike. Concatenating without a separator means node 1 version 23
            /// and node 12 version 3 both hash the string "123".
            /// </summary>
            public override int GetHashCode()
            {
                return String.Format("{0}{1}", NodeId, VersionNumber).GetHashCode();
            }
        }
        #endregion

        /// <summary>
        /// The numeric values are stored in the database and sent on the wire, so they must not be
        /// renumbered.
        /// </summary>
        [TypeConverter(typeof(EnumLocalizer))]
        public enum AccessTypes
        {
            Involved = 0,
            Unit = 1,
            All = 2,
            Department = 3,
            DossierResponsibleCanSee = 4,
        }

        /// <summary>
        /// The values are persisted or transmitted. New ones go at the end, and existing numbers
        /// are not renumbered.
        /// </summary>
        public enum ApprovalProcessIconTypes
        {
            Unknown = 0,

            ProcessNotStarted = 1,
            ProcessFinishedAndApproved = 2,
            ProcessCancelled = 3,

            ProcessInReturnOnTime = 4,
            ProcessInReturnUrgent = 5,
            ProcessInReturnOverDue = 6,

            ProcessOnTime = 7,
            ProcessUrgent = 8,
            ProcessOverDue = 9,

            ProcessInReturnNoDeadline = 10,
            ProcessNoDeadline = 11,

            BeforeOnTime = 12,
            OnManagerOnTime = 13,
            AfterOnTime = 14,

            BeforeUrgent = 15,
            OnManagerUrgent = 16,
            AfterUrgent = 17,

            BeforeOverDue = 18,
            OnManagerOverDue = 19,
            AfterOverDue = 20,

            Before = 21,
            OnManager = 22,
            After = 23,
        }

        /// <summary>
        /// Derived from the parent node type in ArchiveLocation. It is not stored.
        /// </summary>
        public enum ArchiveLocationType
        {
            Normal = 0,
            Private = 1,
            Library = 2,
            InternalArchive = 3,
            ExternalArchive = 4,
        }

        /// <summary>
        /// Flag values in powers of two, so they can be combined.
        /// </summary>
        public enum ChatNotesType
        {
            None = 0,
            Chat = 1,
            UnreadChat = 2,
            Note = 4,
            UnreadNote = 8,
        }

        [TypeConverter(typeof(EnumLocalizer))]
        public enum DocumentTypes
        {
            Inbound = 0,
            Outbound = 1,
            Internal = 2,
            NoDocument = 3,
            Document = 4,
            WorkingDocument = 5,
        }

        [TypeConverter(typeof(EnumLocalizer))]
        public enum RequisitionTypes
        {
            None = 0,
            OldRequisition = 1,
            NewRequistion = 2,
        }

        public enum SecurityGroupActions
        {
            ModifyDossierSecurityGroups = 0,
            RemoveDossierSecurityGroupsIfEqualToCaseSecurityGroups = 1,
            ExtendCaseSecurityGroupsWithDossierSecurityGroups = 2,
            LimitToDossierSecurityGroup = 3,
            DoNotModifySecurityGroups = 4,
            InheritFromParent = 5,
            ClearAndInherit = 6,
        }

        [TypeConverter(typeof(EnumLocalizer))]
        public enum SentTypes
        {
            Yes = 0,
            No = 1,
            NotViaF2 = 2,
        }

        /// <summary>
        /// Event for a dossier being selected by the end user due to some user action like drilling down on an item
        /// </summary>
        public static event F2DossierSelectedHandler F2DossierSelected;
        /// <summary>
        /// Event for a dossier being updated by the end user 
        /// </summary>
        public static event F2DossierBaseEvent F2DossierUpdated;
        /// <summary>
        /// Event for a dossier being deleted by the end user 
        /// </summary>
        public static event F2DossierBaseEvent F2DossierDeleted;
        /// <summary>
        /// Event for a dossier was created, but the dossier has not yet changed any state.
        /// </summary>
        public static event F2DossierBaseEvent BeforeCreateNewVersion;
        /// <summary>
        /// Event for a dossier being createad by the end user 
        /// </summary>
        public static event F2DossierBaseEvent F2DossierNewVersionCreated;

        /// <summary>
        /// Raises the F2DossierSelected event
        /// </summary>
        public static void DoF2DossierSelected(object sender, long? dossierId)
        {
            // Raised without copying the delegate first, so an unsubscribe on another thread
            // between the check and the call can raise NullReferenceException. The same pattern is
            // used in the methods below.
            if (F2DossierSelected != null) F2DossierSelected(sender, dossierId);
        }

        /// <summary>
        /// Raises the F2DossierUpdated event
        /// </summary>
        public static void DoF2DossierUpdated(object sender, long dossierId)
        {
            if (F2DossierUpdated != null) F2DossierUpdated(sender, dossierId, null);
        }

        /// <summary>
        /// Raises the F2DossierDeleted event
        /// </summary>
        public static void DoF2DossierDeleted(object sender, long dossierId)
        {
            if (F2DossierDeleted != null) F2DossierDeleted(sender, dossierId, null);
        }

        /// <summary>
        /// Raises the BeforeCreateNewVersion event
        /// </summary>
        public static void OnBeforeCreateNewVersion(object sender, long dossierId)
        {
            if (BeforeCreateNewVersion != null) BeforeCreateNewVersion(sender, dossierId, null);
        }

        /// <summary>
        /// Raises the F2DossierNewVersionCreated event
        /// </summary>
        public static void DoF2DossierNewVersionCreated(object sender, long dossierId, CreateNewDossierVersionResult newVersionResult)
        {
            if (F2DossierNewVersionCreated != null) F2DossierNewVersionCreated(sender, dossierId, newVersionResult);
        }

        #region Public delegates

        /// <summary>
        /// newVersionResult is non-null only when raised from DoF2DossierNewVersionCreated. The
        /// other raisers pass null.
        /// </summary>
        public delegate void F2DossierBaseEvent(object sender, long dossierId, CreateNewDossierVersionResult newVersionResult);

        /// <summary>
        /// Dossier selection handler, this is for broadcasting when a dossier item has been selected in the ui by the end user
        /// </summary>
        /// <param name="sender">Sender of the dossier, must be a keyValueItem</param>
        /// <param name="dossierId">Dossier</param>
        public delegate void F2DossierSelectedHandler(object sender, long? dossierId);

        /// <summary>
        /// Dossier Location changed handler
        /// </summary>
        /// <param name="sender">Sender of the callback</param>
        /// <param name="location">The updatede dossier location</param>
        /// <param name="add">True if the location should be added to the user</param>
        /// <param name="isUnit">True if the dossier belongs to the unit of the user and not the user</param>
        /// <param name="dossierNodeIds">The dossier node ids that are to be updated</param>
        public delegate void F2DossierLocationChangedHandler(object sender, DossierLocation.Locations location, bool add, bool isUnit, List<long> dossierNodeIds);
        #endregion

        #region Public methods

        /// <summary>
        /// The default titles are localized, so IsDefaultDossierTitle compares against the current
        /// culture only.
        /// </summary>
        public static string GetDossierDefaultTitle(bool isPrivate = false)
        {
            return isPrivate ? _("Mail Without Title") : _("Dossier Without Title");
        }

        /// <summary>
        /// Can a title be replaced by an email subject?
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public static bool IsDefaultDossierTitle(string title)
        {
            // This recognizes a default title only in the current UI language. A title saved under
            // another culture is not matched.
            return title == _("Mail Without Title") || title == _("Dossier Without Title");
        }

        /// <summary>
        /// Returns the access type based upon configuration
        /// </summary>
        /// <param name="allowUnit">If false then default is either involved or authority</param>
        /// <returns></returns>
        public static AccessTypes GetDossierDefaultAccessType(bool allowUnit)
        {

            // Involved is the default when the setting is absent or empty.
            AccessTypes accessType = AccessTypes.Involved;

            // The value is read from the app config on every call.
            string defaultKey = System.Configuration.ConfigurationManager.AppSettings["DefaultDossierAccessType"];

            if (!string.IsNullOrEmpty(defaultKey))
            {
                //Convert string to enum
                if (!Enum.TryParse<AccessTypes>(defaultKey, true, out accessType))
                {
                    // Parsing ignores case. Any unparsable value throws, so a misconfigured key
                    // fails the operation instead of silently defaulting. Note that Enum.TryParse
                    // also accepts numeric strings such as "7".
                    throw new ApplicationException(string.Format("Unable to parse DefaultDossierAccessType from config string: '{0}'. Please fix the DefaultAccessType setting in web.config. Valid values are '{1}'", defaultKey, string.Join(",", Enum.GetNames(typeof(AccessTypes)))));
                }
            }

            //If dossier doesn't allow unit
            //then set unit default to involved.
            if (!allowUnit && accessType == AccessTypes.Unit)
            {
                // When the caller disallows Unit, a Unit default falls back to Involved.
                accessType = AccessTypes.Involved;
            }

            return accessType;
        }

        /// <summary>
        /// Get dictionary with docIds and unread status
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, UnreadStatus> GetUnreadStatusForUnits()
        {
            Dictionary<int, UnreadStatus> statusDictionary = new Dictionary<int, UnreadStatus>();
            // The FOR XML PATH query returns a bare sequence of row elements. Wrapping them in a
            // root makes a parseable document, and a null or empty value gives an empty root. For
            // example, "<row><DocId>5</DocId><Unread>1</Unread></row>" maps 5 to Unread.
            string statusXml = "<rows>" + UnreadStatusForUnits + "</rows>";
            XElement rootTag = XElement.Parse(statusXml);
            if (rootTag.HasElements)
            {
                foreach (XElement row in rootTag.Elements())
                {
                    int? docId = null;
                    UnreadStatus unreadStatus = UnreadStatus.Read;
                    foreach (XElement field in row.Elements())
                    {
                        // Field names are compared in lower case, so the SQL column spelling may
                        // vary in case only.
                        switch (field.Name.ToString().ToLower())
                        {
                            case "docid":
                                // Throws FormatException on a non-numeric DocId.
                                docId = Int32.Parse(field.Value);
                                break;
                            case "unread":
                                // Only "1" counts as unread. Any other value, or a missing field,
                                // means read.
                                unreadStatus = field.Value == "1" ? UnreadStatus.Unread : UnreadStatus.Read;
                                break;
                        }
                    }
                    // Rows without a DocId are skipped. A duplicate DocId keeps the last row.
                    if (docId != null) statusDictionary[(int)docId] = unreadStatus;
                }
            }
            return statusDictionary;
        }



        /// <summary>
        /// Mark the dossier as being sent
        /// </summary>
        /// <param name="closeDossier"></param>
        public void MarkAsSent(DossierTypes dossierType, bool closeDossier, bool hasExternalRecipients)
        {
            // Sets the type first, because the switch below reads DossierType.
            DossierType = dossierType;
            DispatchStatus = Common.DispatchStatus.None;
            // The send date uses local time, consistent with GetServerNow.
            MailSendDate = DateTime.Now;

            switch (DossierType)
            {
                case DossierTypes.SendOutputManager:
                    // With an Output Manager delay configured, DossierDate is left untouched
                    // instead of being stamped with the send date.
                    if (this.SharedSettingsService.OutputManager_DelayConfigured)
                        break;
                    DossierDate = MailSendDate;
                    break;
                case DossierTypes.NotSendViaF2:
                    // A dossier not sent via F2 keeps a date the user has already entered.
                    if (DossierDate == null) DossierDate = MailSendDate;
                    break;
                default:
                    DossierDate = MailSendDate;
                    break;
            }

            //In general the dossier is closed when sent, but it can be overridden.
            if (closeDossier) Status = DossierStatusTypes.Closed;

            // The title at the moment of sending is saved as OriginalTitle.
            OriginalTitle = Title;
            // Private dossiers are never locked on send. Other dossiers get their documents
            // locked.
            if (!this.IsPrivate)
            {
                DocumentsLocked = true;
            }

            // Any external recipient makes the document outbound. Otherwise it is internal.
            DocumentType = (hasExternalRecipients ? DocumentTypes.Outbound : DocumentTypes.Internal);
        }



        /// <summary>
        /// Unmark the dossier as being sent
        /// </summary>
        public void UnmarkAsSent()
        {
            // Reverses only part of MarkAsSent. Status, DossierDate, OriginalTitle and
            // DispatchStatus are not restored.
            MailSendDate = null;

            DocumentsLocked = false;

            // The document type becomes Internal whatever it was before sending.
            DocumentType = DocumentTypes.Internal;

            DossierType = DossierTypes.DraftDossier;
        }

        #endregion
    }
}
