/*
 * Request messages that start a public-disclosure merge. An abstract base holds the requesting
 * staff, case node, target dossier details and two mass-operation ids.
 * OldPublicDisclosureMergingInitiatedEvent adds per-item include and comment choices for dossiers,
 * documents, remarks and requisitions, plus sorting lists. PublicDisclosureMergingInitiatedEvent
 * instead adds enum-based sort settings, merge options, progress counters and a failing exception.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.PublicDisclosures
{
    public abstract class PublicDisclosureMergingInitiatedEventBase
    {
        public int RequestingUserStaffId { get; set; }
        public long CaseNodeId { get; set; }
        public bool UserAcceptedReuseOfExistingPD { get; set; }
        public bool? RemoveUnwantedFiles { get; set; }
        public MergingIncludedContent? IncludedContent { get; set; }
        public string DossierTitle { get; set; }
        public long? ExistingDossierNodeId { get; set; }
        /// <summary>
        /// PublicDisclosureMergingCompletedEvent copies this value into its
        /// DossierNodeIdForMergedPublicDisclosure.
        /// </summary>
        public long DossierNodeIdForCreatedPDFs { get; set; }
        public long DossierDocumentNumberForCreatedPDFs { get; set; }
        /// <summary>
        /// Both mass-operation ids are carried unchanged into the completion and failure messages.
        /// </summary>
        public long DossiersMassOperationId { get; set; }
        public long MassOperationId { get; set; }
    }

    public class OldPublicDisclosureMergingInitiatedEvent : PublicDisclosureMergingInitiatedEventBase
    {
        /// <summary>
        /// These arrays and lists are null unless assigned; the parameterless constructor does not
        /// create them.
        /// </summary>
        public CreatePublicDisclosureDossierMergingArg[] Dossiers { get; set; }
        public CreatePublicDisclosureDocumentMergingArg[] Documents { get; set; }
        public CreatePublicDisclosureRemarkMergingArg[] Remarks { get; set; }
        public CreatePublicDisclosureRequisitionMergingArg[] Requisitions { get; set; }
        public List<string> SortingColumns { get; set; }
        public List<PublicDisclosureSortDirectionMergingArgs> SortingDirections { get; set; }

        public OldPublicDisclosureMergingInitiatedEvent()
        {
        }
    }

    public class CreatePublicDisclosureDossierMergingArg
    {
        public long NodeId { get; set; }
        public bool IsIncluded { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Shared include flag and comment for item arguments. Documents add a NodeId, and remarks and
    /// requisitions add an Id. The dossier argument declares both fields itself rather than
    /// deriving from this class.
    /// </summary>
    public class CreatePublicDisclosureDossierItemMergingArgs
    {
        public bool IsIncluded { get; set; }
        public string Comment { get; set; }
    }

    public class CreatePublicDisclosureDocumentMergingArg : CreatePublicDisclosureDossierItemMergingArgs
    {
        public long NodeId { get; set; }
    }

    public class CreatePublicDisclosureRemarkMergingArg : CreatePublicDisclosureDossierItemMergingArgs
    {
        public long Id { get; set; }
    }

    public class CreatePublicDisclosureRequisitionMergingArg : CreatePublicDisclosureDossierItemMergingArgs
    {
        public long Id { get; set; }
    }

    public class PublicDisclosureMergingInitiatedEvent : PublicDisclosureMergingInitiatedEventBase
    {
        public bool? CreateNewDossierForPublicDisclosure { get; set; }
        public MergingPublicDisclosureSortProperties? SortProperty { get; set; }
        public MergingPublicDisclosureSortDirection? SortDirection { get; set; }
        public bool SeperateCases { get; set; }
        public bool? RemoveDuplicateDocuments { get; set; }
        public string Template { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// On a new instance, the counters start at zero and FailingException is null.
        /// </summary>
        public int NumberOfDossierMassOperationsCompleted { get; set; }
        public int NumberOfMassOperationsCompleted { get; set; }
        public Exception FailingException { get; set; }
        public bool OldModule { get; set; }
    }
}
