
/*
 * Holds one action code in a tree, linked by Id and ParentId, with HasChildren marking whether it
 * has child codes and two nullable journal plan code ids.
 */
namespace PrivaVia.Product.F2.Common.ActionCode
{
    public class ActionCodeDTO
    {
        public bool HasChildren { get; set; }

        public int? JournalPlanParentCodeId { get; set; }

        public int? JournalPlanCodeId { get; set; }

        public int Id { get; set; }

        public int? ParentId { get; set; }

        public string Title { get; set; }

        public bool IsActive { get; set; }

        public bool IsSelected { get; set; }

        public bool CanEdit { get; set; }

        public bool IsInherit { get; set; }
        
        public ActionCodeDTO()
        {

        }

        public ActionCodeDTO(int id, int? parentId, string title, bool isActive, bool hasChildrun, int? journalPlanCodeId, int? journalPlanParentCodeId)
        {
            Id = id;
            ParentId = parentId;
            Title = title;
            IsActive = isActive;
            HasChildren = hasChildrun;
            JournalPlanCodeId = journalPlanCodeId;
            JournalPlanParentCodeId = journalPlanParentCodeId;
            // Only this constructor sets CanEdit to true; the parameterless one leaves CanEdit,
            // IsSelected and IsInherit at false.
            CanEdit = true;
        }
    }
}
