/*
 * Validates and applies create, update and delete requests for case relations, turning the DTO
 * relation types into stored rows through RelatedCaseHandler. The child type is never stored: it
 * becomes a parent row with the ends swapped. Each create and update then re-reads the row from
 * the caller's side as a DTO. Before any write, the service rejects duplicate pairs in either
 * direction and self-relations.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.RelatedCase;

namespace PrivaVia.Cabinet.Server.Server.RelatedCase
{
    public class RelatedCaseService
    {
        /// <summary>
        /// The delegate is named _ so that user-facing messages can be written as _("...") for
        /// localization.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private RelatedCaseHandler RelatedCaseHandler { get; set; }
        private SimpleCaseHandler SimpleCaseHandler { get; set; }

        private CaseHandler CaseHandler {get; set;}

        public RelatedCaseService()
        {
            this.RelatedCaseHandler = new RelatedCaseHandler();
            SimpleCaseHandler = new SimpleCaseHandler();
            CaseHandler = new CaseHandler();
        }

        public Server.RelatedCase.RelatedCase GetRelatedCase(long id)
        {
            return RelatedCaseHandler.GetRelatedCase(id);
        }
        public List<RelatedCaseDTO> GetRelatedCases(long caseId)
        {
            var s = RelatedCaseHandler.GetRelatedCasesDTO(caseId);
            return s;
        }

        /// <summary>
        /// Counts related cases in either direction through SimpleCaseHandler's read, which applies
        /// its own visibility rules. The UNION removes a case that is linked both ways, so it
        /// counts once.
        /// </summary>
        public int GetRelatedCasesCountWithAccessControl(long caseId)
        {
            string whereClause = @"F2Case.nodeId IN (SELECT RelatedCaseNodeId FROM RelatedCase WHERE CaseNodeId = @param1 UNION 
                                            SELECT CaseNodeId FROM RelatedCase WHERE RelatedCaseNodeId = @param1)";

            return SimpleCaseHandler.Read(whereClause, new Dictionary<string, object>()
            {
                {"param1", caseId}
            }, null, 0).Count;
        }

        /// <summary>
        /// The Parent, Duplicated and Related types map one to one. Child takes the swapped path.
        /// Any other value throws.
        /// </summary>
        public RelatedCaseDTO CreateCaseRelation(CreateCaseRelationArgs args)
        {
            switch (args.Relation)
            {
                case RelatedCaseDTO.RelationType.Parent:
                    return CreateCaseRelationInternal(args.CaseId, args.RelatedCaseId, Relations.Parent);

                case RelatedCaseDTO.RelationType.Duplicated:
                    return CreateCaseRelationInternal(args.CaseId, args.RelatedCaseId, Relations.Duplicated);

                case RelatedCaseDTO.RelationType.Related:
                    return CreateCaseRelationInternal(args.CaseId, args.RelatedCaseId, Relations.Related);

                case RelatedCaseDTO.RelationType.Child:
                    return CreateChildRelationInternal(args.CaseId, args.RelatedCaseId);
                
                default:
                    throw new NotImplementedException($"No relation match found for: {args.Relation}");
            }
        }

        /// <summary>
        /// A child link is stored as a parent link with the two cases swapped. The returned DTO is
        /// then read again from the caller's own side, where the link shows as a child.
        /// </summary>
        private RelatedCaseDTO CreateChildRelationInternal(long caseId, long relatedCaseId)
        {
            // The ends are swapped, so the related case becomes the parent of the calling case.
            var relation = CreateCaseRelationInternal(relatedCaseId, caseId, Relations.Parent);
            // Index 0 assumes the new row is visible to the current user through the
            // access-control filter.
            return RelatedCaseHandler.GetRelatedCasesDTO(caseId, relation.Id)[0];
        }
        private RelatedCaseDTO CreateCaseRelationInternal(long caseId, long relatedCaseId, Relations relation)
        {
            // The duplicate check runs before the self check, so a pair that already exists throws
            // RelationAlreadyExistsException even when both ids are equal.
            if (RelatedCaseHandler.Exists(caseId, relatedCaseId, out var relations))
            {
                throw BuildRelationAlreadyExistsException(relations);
            }
            if (caseId == relatedCaseId)
            {
                throw new ValidationException(_("You cannot relate a case to itself."));
            }

            Server.RelatedCase.RelatedCase createdRelatedCase = RelatedCaseHandler.Create(new Server.RelatedCase.RelatedCase(caseId, relatedCaseId, relation));

            return RelatedCaseHandler.GetRelatedCasesDTO(caseId, createdRelatedCase.Id)[0];
        }

        /// <summary>
        /// Both cases must still be readable before the row is deleted. The returned case is the
        /// stored CaseId end, which may not be the caller's case.
        /// </summary>
        public F2Case DeleteCaseRelation(long id)
        {
            Server.RelatedCase.RelatedCase relatedCase = GetRelatedCase(id);
            F2Case currentCase = CaseHandler.Read(relatedCase.CaseId, false);
            F2Case @case = CaseHandler.Read(relatedCase.RelatedCaseId, false);
            if (currentCase == null || @case == null)
                throw new MissingResourceException($"Unknown case relation {id}.");
            RelatedCaseHandler.Delete(id);
            return currentCase;
        }

        /*
         * In the database relations are in the same direction as the drag and drop operation.
         * Ex. Child relation dragged from A to B becomes B -> A (drop target -> dragged target). 
         * State is needed from the front-end to know where the relation is coming from and how it should be handled,
         * since relation in the database will always be same as dragging direction.
         */
        public RelatedCaseDTO UpdateRelatedCase(UpdateCaseRelationArgs args)
        {
            Server.RelatedCase.RelatedCase relatedCase = RelatedCaseHandler.GetRelatedCase(args.Id);
            
            var origCaseId = relatedCase.CaseId;
            var newRelationCaseId = args.NewRelatedCaseId;
            Relations newRelation;

            // For a child, the result is always a parent row. Take an existing row (1,2,Parent).
            // If SelfCaseId is 2, the row stays (1,2). If SelfCaseId is 1 and NewRelatedCaseId is
            // 3, it becomes (3,1).
            if (args.NewRelation == RelatedCaseDTO.RelationType.Child)
            {
                if (relatedCase.Relation == Relations.Parent && relatedCase.RelatedCaseId == args.SelfCaseId)
                {
                    newRelationCaseId = relatedCase.RelatedCaseId;
                }
                else
                {
                    origCaseId = args.NewRelatedCaseId;
                    newRelationCaseId = relatedCase.CaseId;
                }
                    
                newRelation = Relations.Parent;
                
            } else {
                // IF relation drag & dropped, but rearranged, so selected case is in the same position as previous when drag & dropped
                if (relatedCase.Relation == Relations.Parent && relatedCase.RelatedCaseId == args.SelfCaseId)
                {
                    origCaseId = relatedCase.RelatedCaseId;
                }

                // Any type other than Parent or Duplicated falls through to Related.
                newRelation = args.NewRelation == RelatedCaseDTO.RelationType.Parent
                    ? Relations.Parent
                    : args.NewRelation == RelatedCaseDTO.RelationType.Duplicated
                        ? Relations.Duplicated
                        : Relations.Related;
            }
            
            return UpdateRelatedCaseInternal(args.Id, origCaseId, newRelationCaseId, newRelation, args.SelfCaseId);
        }

        private RelatedCaseDTO UpdateRelatedCaseInternal(long id, long newCaseId, long newRelatedCaseId, Relations newRelation, long selfCaseId)
        {
            Server.RelatedCase.RelatedCase existingRelatedCase = RelatedCaseHandler.GetRelatedCase(id);

            // The flag is true when either existing end is missing from the new pair. Swapping the
            // same two ids, as in (1,2) to (2,1), gives false, which skips Exists because that
            // check would find this very row. Changing (1,2) to (1,3) gives true.
            bool relationChanged = existingRelatedCase.CaseId != newCaseId && existingRelatedCase.CaseId != newRelatedCaseId ||
                               existingRelatedCase.RelatedCaseId != newCaseId && existingRelatedCase.RelatedCaseId != newRelatedCaseId;
            
            Server.RelatedCase.RelatedCase updatedRelatedCase;
            if (relationChanged)
            {
                // Make sure the updated relation does not already exist
                if (RelatedCaseHandler.Exists(newCaseId, newRelatedCaseId, out var relations))
                {
                    throw BuildRelationAlreadyExistsException(relations);
                }

                if (newCaseId == newRelatedCaseId)
                {
                    throw new ValidationException(_("You cannot relate a case to itself."));
                }
            }

            // The write always happens, even when only the relation kind changes.
            updatedRelatedCase = RelatedCaseHandler.UpdateRelatedCase(
                new Server.RelatedCase.RelatedCase(id, newCaseId, newRelatedCaseId,
                    newRelation));

            // The result is read from SelfCaseId's side, so the reported type matches the caller's
            // view. Index 0 again assumes the row is visible to the user.
            return RelatedCaseHandler.GetRelatedCasesDTO(selfCaseId, updatedRelatedCase.Id)[0];
        }

        private RelationAlreadyExistsException BuildRelationAlreadyExistsException(Server.RelatedCase.RelatedCase relations)
        {
            // Any stored relation other than Parent or Duplicated is reported as Related.
            var relation = (relations.Relation == Relations.Parent ? RelatedCaseDTO.RelationType.Parent :
                                    relations.Relation == Relations.Duplicated ? RelatedCaseDTO.RelationType.Duplicated :
                                    RelatedCaseDTO.RelationType.Related
            );
            return new RelationAlreadyExistsException(relations.CaseId, relations.RelatedCaseId, relation, _("A relation between cases already exists."));
        }
    }
}
