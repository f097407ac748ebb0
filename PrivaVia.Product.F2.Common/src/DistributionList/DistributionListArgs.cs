/*
 * Request and result types for the criteria-based distribution list operations: fetching criteria,
 * creating, updating, renaming, deleting or deactivating, reactivating, clearing, adding criteria
 * and handling a deleted party. Most requests derive from DistributionListBaseArgs, which carries
 * the id of the target list. Results wrap EsdhParty values or DistributionListInfo. The equality
 * comparer treats criteria with the same DocId as duplicates.
 */
using PrivaVia.Product.F2.Common.DistributionList.Helpers;

namespace PrivaVia.Product.F2.Common.DistributionList
{
    /// <summary>
    /// Common base for requests that target one existing list by its DocId.
    /// </summary>
    public class DistributionListBaseArgs
    {
        public int DistributionListDocId { get; set; }
    }
    public class GetDistributionListCriteriaInfosArgs : DistributionListBaseArgs
    {
        public bool IsPrivate { get; set; }
        public bool IncludeDeactivatedParties { get; set; }
    }
    public class CreateDistributionListArgs
    {
        public string Name { get; set; }
        public bool IsPrivate { get; set; }
        public string SynchronizationKey { get; set; }
        public List<CreateCriteriaArgs> Criterias { get; set; }
        public string AffirmationString { get; set; }
        public bool CreateDespiteInactiveDLWithSameName { get; set; }

    }

    public class CreateCriteriaArgs
    {
        public bool IncludeEmployees { get; set; }
        public bool IncludeSubOrganizations { get; set; }
        public bool ExcludeSubOrganizationMailBoxes { get; set; }
        public int? RoleType { get; set; }
        public int CriteriaDocId { get; set; }
    }

    /// <summary>
    /// IsPrivate is nullable here, unlike in CreateDistributionListArgs, so an update can leave it
    /// unset.
    /// </summary>
    public class UpdateDistributionListArgs : DistributionListBaseArgs
    {
        public string Name { get; set; }
        public bool? IsPrivate { get; set; }
        public string SynchronizationKey { get; set; }
        public List<CreateCriteriaArgs> Criterias { get; set; }
    }

    public class UpdateDistributionListNameArgs : DistributionListBaseArgs
    {
        public string Name { get; set; }
    }

    public class DeleteDistributionListArgs : DistributionListBaseArgs
    {
        public bool DeactivateOnly { get; set; }

    }

    public class ReactivateDistributionListArgs : DistributionListBaseArgs
    {

    }
       
    public class HandleDeletedPartyArgs
    {
        public int PartyDocId { get; set; }
    }
    /// <summary>
    /// Adds several criteria at once to the list named by the inherited DistributionListDocId.
    /// </summary>
    public class AddDistributionListCriteriasArgs:DistributionListBaseArgs
    {
        public List<AddDistributionListCriteriaArgs> Items { get; set; }
    }

    public class AddDistributionListCriteriaArgs
    {
        public int DocId { get; set; }
        public int? TrustCode { get; set; }
        public bool IncludeEmployees { get; set; }
        public bool IncludeSubOrganizations { get; set; }
        public bool ExcludeSubOrganizationMailBoxes { get; set; }
    }

    /// <summary>
    /// Compares criteria by DocId alone and ignores TrustCode and the include flags. For example,
    /// two entries with DocId 7 but different TrustCode values count as equal, and Distinct with
    /// this comparer keeps only the first.
    /// </summary>
    public class AddDistributionListCriteriaArgsEqualityComparer : IEqualityComparer<AddDistributionListCriteriaArgs>
    {
        public bool Equals(AddDistributionListCriteriaArgs? x, AddDistributionListCriteriaArgs? y)
        {
            return x.DocId.Equals(y.DocId);
        }

        /// <summary>
        /// Hash from DocId only, matching Equals so equal criteria share a hash.
        /// </summary>
        public int GetHashCode(AddDistributionListCriteriaArgs obj)
        {
            return obj.DocId.GetHashCode();
        }
    }

    /// <summary>
    /// Needs only the inherited list id.
    /// </summary>
    public class ClearDistributionListArgs:DistributionListBaseArgs
    {

    }

    //The main result type
    public class DistributionListCriteriaInfosDTO
    {
        public List<DistributionListCriteriaInfo> Infos { get; set; }
        public DistributionListDTO? DistributionListDTO { get; set; }
    }
    //Return types that should not be an extension of the base types

    public class DistributionListBaseDTO
    {
        public EsdhParty DistributionList { get; set; }
    }

    /// <summary>
    /// Create and update results add nothing to the base, so both return only the list as an
    /// EsdhParty.
    /// </summary>
    public class CreateDistributionListDTO : DistributionListBaseDTO
    {
    }
    public class UpdateDistributionListDTO : DistributionListBaseDTO
    {

    }

    public class DeleteDistributionListResult
    {
        public DeleteResult DeleteResult { get; set; }
        public List<EsdhParty> Parents { get; set; }
    }

    public class ReactivateDistributionListResult
    {
        public bool Success { get; set; }
        public bool ListWasAlreadyActive { get; set; }
        public EsdhParty DistributionList { get; set; }
    }

    public class HandleDeletedPartyDTO
    {
        public List<DeleteDistributionListResult> DeletedOrDeactivatedList { get; set; }
    }

    public class DistributionListsDTO
    {
        public List<DistributionListDTO> Items { get; set; }
    }

    public class DistributionListWithSyncKeyIdsDTO
    {
        public List<int> DistributionListIds { get; set; }
    }

    /// <summary>
    /// Splits a bulk deactivation into the ids that succeeded and those that failed.
    /// </summary>
    public class DeactivateAllWithASynchronizationKeyDTO
    {
        public List<int> SucceededIds { get; set; }
        public List<int> FailedIds { get; set; }
    }
    /// <summary>
    /// Pairs the list's party info with optional extra details.
    /// </summary>
    public class DistributionListDTO
    {
        public DistributionListInfo Party { get; set; }
        public AdditionalDistributionListInfoDTO? AdditionalInfo { get; set; }
    }

    public class AdditionalDistributionListInfoDTO
    {
        // Created, Edited, CreatedBy, EditedBy
        public DocDates Dates { get; set; }
    }
}
