/*
 * Defines the serializable argument and result types for endorsement calls: creating one on a
 * node, fetching one by id or all for a node, updating, and marking one as seen. Each type has a
 * parameterless constructor and one that sets every property without checks. Update and
 * mark-as-seen carry a PreviousVersionLastUpdated time alongside the id, and
 * EndorsementLastUpdateInfo reports an endorsement's last-updated time and user name.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Endorsements
{
    [Serializable]
    public class CreateEndorsementArgs
    {
        public long NodeId { get; set; }

        public string Description { get; set; }

        public List<EndorsementTypeDTO> EndorsementTypes { get; set; }

        /// <summary>
        /// The types list is kept as the given reference, so later changes to that list show up in
        /// the args.
        /// </summary>
        public CreateEndorsementArgs() { }

        public CreateEndorsementArgs(long nodeId, string description, List<EndorsementTypeDTO> types)
        {
            this.NodeId = nodeId;
            this.Description = description;
            EndorsementTypes = types;
        }
    }

    [Serializable]
    public class GetEndorsementByIdArgs
    {
        public long EndorsementId { get; set; }

        public GetEndorsementByIdArgs() { }

        public GetEndorsementByIdArgs(long endorsementId)
        {
            this.EndorsementId = endorsementId;
        }
    }
    [Serializable]
    public class MarkEndorsementAsSeenArgs
    {

        /// <summary>
        /// The property is spelled EndorsmentId here, unlike EndorsementId in the other types, so
        /// code binding by name must use this spelling.
        /// </summary>
        public long EndorsmentId { get; set; }
        public DateTime PreviousVersionLastUpdated { get; set; }

        public MarkEndorsementAsSeenArgs() { }

        public MarkEndorsementAsSeenArgs(long endorsementId, DateTime previousVersionLastUpdated) 
        {
            this.EndorsmentId = endorsementId;
            this.PreviousVersionLastUpdated = previousVersionLastUpdated;
        }
    }
    [Serializable]
    public class EndorsementsDTO
    {
        public List<EndorsementDTO> Endorsements { get; set; }

        /// <summary>
        /// The parameterless constructor starts with an empty list, while the other keeps whatever
        /// list it is given, null included.
        /// </summary>
        public EndorsementsDTO()
        {
            Endorsements = new List<EndorsementDTO>();
        }

        public EndorsementsDTO(List<EndorsementDTO> endorsements)
        {
            this.Endorsements = endorsements;
        }
    }
    
    [Serializable]
    public class UpdateEndorsementArgs
    {
        public long EndorsementId { get; set; }

        public string Description { get; set; }

        public List<EndorsementTypeDTO> EndorsementTypes { get; set; }

        public DateTime PreviousVersionLastUpdated { get; set; }

        public UpdateEndorsementArgs() { }

        public UpdateEndorsementArgs(long endorsementId, string description, List<EndorsementTypeDTO> types,DateTime previousVersionLastUpdated)
        {
            this.EndorsementId = endorsementId;
            this.Description = description;
            this.EndorsementTypes = types;
            this.PreviousVersionLastUpdated = previousVersionLastUpdated;
        }

    }

    [Serializable]
    public class GetEndorsementsForNodeArgs
    {
        public long NodeId { get; set; }

        public GetEndorsementsForNodeArgs() { }

        public GetEndorsementsForNodeArgs(long nodeId) 
        {
            this.NodeId = nodeId;
        }
    }

    /// <summary>
    /// Carries the id, last-updated time and updating user's name for one endorsement.
    /// </summary>
    [Serializable]
    public class EndorsementLastUpdateInfo
    {
        public long Id { get; set; }

        public DateTime LastUpdated { get; set; }

        public string LastUpdatedByUserName { get; set; } // computed field only - do not save

        public EndorsementLastUpdateInfo() { }

        public EndorsementLastUpdateInfo(long id, DateTime lastUpdated, string lastUpdatedByUserName) 
        {
            this.Id = id;
            this.LastUpdated = lastUpdated;
            this.LastUpdatedByUserName = lastUpdatedByUserName;
        }
    }
}
