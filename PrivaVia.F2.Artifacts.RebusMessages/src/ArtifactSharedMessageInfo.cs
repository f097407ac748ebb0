using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common.Artifacts;

using System;

namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Shred infromation between currently supported artifacts
    /// </summary>
    public abstract class ArtifactSharedMessageInfo : IMessageUserInfo
    {
        /// <summary>
        /// Id of artifact type - ID of ArtifactType entity
        /// </summary>
        public string ArtifactTypeId { get; set; }
        
        /// <summary>
        /// Name of the artifact
        /// </summary>
        public string ArtifactName { get; set; }
        
        /// <summary>
        /// ID of the internal mass operation (used for tracking the number of outgoing dispatches)
        /// </summary>
        public long MassOperationId { get; set; }
        
        /// <summary>
        /// Hash of the session guid
        /// </summary>
        public string SessionGuidHash { get; set; }
        
        /// <summary>
        /// DocId of acting user in Docsflow
        /// </summary>
        public int ActingUserDocId { get; set; }
        
        /// <summary>
        /// OrganizationId of acting user in Docsflow
        /// </summary>
        public int? ActingUserOrganizationId { get; set; }
        
        /// <summary>
        /// Language of acting user in Docsflow
        /// </summary>
        public string ActingUserLanguage { get; set; }
        
        /// <summary>
        /// Logon staff id used in sist authentication process
        /// </summary>
        public int? LogOnStaffId { get; set; }
        
        /// <summary>
        /// Logon user name used in sist authentication process
        /// </summary>
        public string LogOnUsername { get; set; }
        
        /// <summary>
        /// Comment for the artifact
        /// </summary>
        public string Comment { get; set; }
        
        /// <summary>
        /// Artifact Action
        /// </summary>
        public ArtifactAction Action { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public ArtifactSharedMessageInfo() { }
        
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="message"></param>
        public ArtifactSharedMessageInfo(ArtifactSharedMessageInfo message) 
        {
            // Every shared property is copied here, so a property added to this class must also be
            // added to this list, or it will be left at its default when the context passes to the
            // next message. The copy is shallow: the strings are shared references and the value
            // types are copied. Action is also carried over, so a derived message keeps the action
            // of its source message unless the caller sets it again. A null message throws
            // NullReferenceException on this line.
            ArtifactTypeId = message.ArtifactTypeId;
            ArtifactName = message.ArtifactName;
            MassOperationId = message.MassOperationId;
            SessionGuidHash = message.SessionGuidHash;
            ActingUserDocId = message.ActingUserDocId;
            ActingUserOrganizationId = message.ActingUserOrganizationId;
            ActingUserLanguage = message.ActingUserLanguage;
            LogOnStaffId = message.LogOnStaffId;
            LogOnUsername = message.LogOnUsername;
            Comment = message.Comment;
            // Action is copied last with the rest of the context, and nothing here changes it to
            // fit the new message type.
            Action = message.Action;
        }
    }
}
