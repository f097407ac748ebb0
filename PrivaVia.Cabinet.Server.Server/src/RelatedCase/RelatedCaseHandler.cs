/*
 * Reads and writes case-to-case relations through a generic table handler, and builds
 * access-filtered DTO lists with raw SQL. A relation row is directional, but Exists,
 * GetRelatedCases and GetRelatedCasesDTO all match a case on either end. Create and
 * UpdateRelatedCase re-read the row after writing it, so callers get the stored state back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedCase;

namespace PrivaVia.Cabinet.Server.Server.RelatedCase
{
    public class RelatedCaseHandler
    {
        /// <summary>
        /// The container is resolved again on every access, so the current user is looked up per
        /// call rather than fixed when the handler is built.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        
        private GenericHandler<RelatedCase> Handler { get; set; }

        public RelatedCaseHandler()
        {
            Handler = new GenericHandler<RelatedCase>();
        }

        public RelatedCase Create(RelatedCase relatedCase)
        {
            // Create returns the new key boxed as an object. The row is then fetched by that key
            // so the caller receives the stored record.
            long id = (long)Handler.Create(relatedCase);
            return Handler.Get(id);
        }

        public bool Exists(long caseId, long relatedCaseId, out RelatedCase relation)
        {
            // In SQL, "and" binds tighter than "or", so the filter finds the pair in either
            // direction. For example, Exists(5, 9) also matches a stored row (9, 5). When more
            // than one row matches, only the first is returned.
            var relations = Handler.Read("caseNodeId=@param1 and relatedCaseNodeId=@param2 or caseNodeId=@param2 and relatedCaseNodeId=@param1", caseId, relatedCaseId);
            if (relations.Count == 0)
            {
                relation = null;
                return false;
            }

            relation = relations[0];
            return true;
        }

        public List<RelatedCase> GetRelatedCases(long caseId)
        {
            return Handler.Read("caseNodeId=@param1 or relatedCaseNodeId=@param1", caseId);
        }

        /// <summary>
        /// Non-legacy version that doesn't use views
        /// </summary>
        public List<RelatedCaseDTO> GetRelatedCasesDTO(long caseId, long? relationId = null)
        {
            var nodeBaseHandler = new NodeBaseHandler();
            string accessControlWhere = "";
            var accessControlParameters = new Dictionary<string, object>();
            // The call fills the where text and its parameters by ref against the CaseNodeId
            // column of the derived table below.
            nodeBaseHandler.GetNodeAccesControlWhere(ref accessControlWhere, ref accessControlParameters, "CaseNodeId");
            // The first branch lists cases that this case points at. The second branch lists cases
            // that point at this case, with stored relation 0 reported as 3, so the same row reads
            // differently from each end. Each Has column is 1 or NULL from TOP 1 1.
            string query = @"
select *
from (
  select 
    rc.Id, 
	c.nodeId as CaseNodeId, 
	c.F2CaseNumber as CaseNumber, 
	ec.title as CaseTitle, 
    rc.Relation, 
	(select TOP 1 1 from BOMCase where NodeId = c.nodeId) as HasBom,
	(select TOP 1 1 from Meeting where F2Case_NodeId = c.nodeId and MeetingType = 0) as HasMeeting,
	(select TOP 1 1 from Meeting where F2Case_NodeId = c.nodeId and MeetingType = 1) as HasManager,
	(SELECT TOP 1 1 FROM TaskGuide WHERE TaskGuide.Id = (SELECT TaskGuide_Id FROM TaskGuideInstance WHERE CaseNodeId = c.nodeId )) as HasTaskGuide
  from RelatedCase rc
  join F2Case c
    on c.nodeId = rc.RelatedCaseNodeId
  join EsdhCaseBase ec
    on ec.nodeId = rc.RelatedCaseNodeId
  where rc.CaseNodeId = @caseId and exists (select 1 from node where id = c.NodeId and deleted  is null)

  union all

  select 
    rc.Id, 
	c.nodeId, 
	c.F2CaseNumber, 
	ec.title, 
	case 
      when rc.Relation = 0 then 3
	    else rc.Relation
    end as Relation,   
	(select TOP 1 1 from BOMCase where NodeId = c.nodeId) as HasBom,
	(select TOP 1 1 from Meeting where F2Case_NodeId = c.nodeId and MeetingType = 0) as HasMeeting,
	(select TOP 1 1 from Meeting where F2Case_NodeId = c.nodeId and MeetingType = 1) as HasManager,
	(SELECT TOP 1 1 FROM TaskGuide WHERE TaskGuide.Id = (SELECT TaskGuide_Id FROM TaskGuideInstance WHERE CaseNodeId = c.nodeId )) as HasTaskGuide
  from RelatedCase rc
  join F2Case c
    on c.nodeId = rc.CaseNodeId
  join EsdhCaseBase ec
    on ec.nodeId = rc.CaseNodeId
  where rc.RelatedCaseNodeId = @caseId and exists (select 1 from node where id = c.NodeId and deleted is null)
) T
where " + accessControlWhere;
            // The extra filter is appended after the access-control clause and matches the Id
            // column of the derived table T.
            if (relationId != null) query += "\n and Id = @relationId";

            // @relationId is always bound, as -1 when no id is given. @staffId is bound although
            // the text shown here never names it, so it is available to the access-control clause.
            var res = new DBHandler()
                .Command(query)
                .Parameter("@caseId", caseId)
                .Parameter("@relationId", relationId ?? -1)
                .Parameter("@staffId", CurrentUserInfo.StaffId)
                .Read(row => new RelatedCaseDTO
                {
                    Id = (long)row["Id"],
                    CaseId = (long)row["CaseNodeId"],
                    CaseNumber = (string)row["CaseNumber"],
                    CaseTitle = (string)row["CaseTitle"],
                    Relation = (RelatedCaseDTO.RelationType)(int)row["Relation"],
                    OriginCaseId = caseId,
                    HasBOM = row["HasBom"] != DBNull.Value,
                    HasMeeting = row["HasMeeting"] != DBNull.Value,
                    HasF2Manager = row["HasManager"] != DBNull.Value,
                    HasTaskGuide = row["HasTaskGuide"] != DBNull.Value
                })
                .ToList();
            // The rows are sorted by related case id in ascending order. For example, ids 12, 4
            // and 9 come back as 4, 9 and 12.
            res.Sort((a, b) => a.CaseId < b.CaseId ? -1 : a.CaseId > b.CaseId ? 1 : 0);

            return res;
        }

        public void Delete(long id)
        {
            Handler.DeleteById(id);
        }

        public RelatedCase UpdateRelatedCase(RelatedCase relatedCase)
        {
            Handler.Update(relatedCase);
            return Handler.Get(relatedCase.Id);
        }

        /// <summary>
        /// A missing row is rethrown with a message that names the relation id.
        /// </summary>
        public RelatedCase GetRelatedCase(long id)
        {
            try
            {
                return Handler.Get(id);
            }
            catch (MissingResourceException)
            {
                throw new MissingResourceException($"Unknown case relation {id}.");
            }
        }
    }
}
