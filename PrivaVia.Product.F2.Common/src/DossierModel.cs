/*
 * Bundles a dossier with the data shown beside it into one serializable object. It is filled
 * either property by property after the empty constructor, or all at once through the full
 * constructor, which stores each argument as given.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Autosave;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A dossier with everything the dossier window shows beside it: its parties and other
    /// additional information, where it lies for the user and the user's unit, its delivery and
    /// mail options, info entries, sub-nodes, approval process, related parties, public
    /// disclosures, unsaved autosaved documents and process step.
    /// </summary>
    [Serializable]
    public class DossierModel
    {
        public F2Dossier F2Dossier { get; set; }
        public AdditionalF2DossierInfo AdditionalInfo { get; set; }
        public UserDossierLocation MyUnitUserDossierLocation { get; set; }
        public UserDossierLocation MyUserDossierLocation { get; set; }
        public DeliveryOptionsDTO DeliveryOptions { get; set; }
        public DossierMailOptionsDTO MailOptions { get; set; }
        public List<NodeInfoDTO> UserInfos { get; set; }
        public List<DossierSubNode> SubNodes { get; set; }
        public ApprovalProcessDTO ApprovalProcess { get; set; }
        public List<RelatedPartiesGridItemDTO> RelatedParties { get; set; }
        /// <summary>
        /// Only the number of public disclosures is held here, not the disclosures themselves.
        /// </summary>
        public int PublicDisclosureCount { get; set; }
        public List<UnsavedChangesDTO> UnsavedChanges { get; set; }
        public EnumTypeItem ProcessStep { get; set; }

        /// <summary>
        /// Leaves every reference, including the four lists, null and PublicDisclosureCount at 0,
        /// so readers must check the lists for null before iterating.
        /// </summary>
        public DossierModel()
        {
        }

        /// <summary>
        /// No argument is checked. The lists are stored as references, so later changes to a list
        /// that was passed in also show up in this model.
        /// </summary>
        public DossierModel(F2Dossier f2Dossier, AdditionalF2DossierInfo additionalInfo, UserDossierLocation myUnitUserDossierLocation,
            UserDossierLocation myUserDossierLocation, DeliveryOptionsDTO deliveryOptions, DossierMailOptionsDTO mailOptions, List<NodeInfoDTO> userInfos,
            List<DossierSubNode> subNodes, ApprovalProcessDTO approvalProcess, List<RelatedPartiesGridItemDTO> relatedParties, int publicDisclosureCount,
            List<UnsavedChangesDTO> unsavedChanges, EnumTypeItem processStep)
        {
            // None of these assignments depends on another, so their order does not matter.
            F2Dossier = f2Dossier;
            AdditionalInfo = additionalInfo;
            MyUnitUserDossierLocation = myUnitUserDossierLocation;
            MyUserDossierLocation = myUserDossierLocation;
            DeliveryOptions = deliveryOptions;
            MailOptions = mailOptions;
            UserInfos = userInfos;
            SubNodes = subNodes;
            ApprovalProcess = approvalProcess;
            RelatedParties = relatedParties;
            PublicDisclosureCount = publicDisclosureCount;
            UnsavedChanges = unsavedChanges;
            ProcessStep = processStep;
        }
    }
}
