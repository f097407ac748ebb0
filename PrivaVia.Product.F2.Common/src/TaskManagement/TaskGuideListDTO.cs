/*
 * Lists task guides, each with a key, title, description, keyword matching and switch-transfer
 * settings.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskGuideListDTO
    {
        public TaskGuideListItemDTO[] Items { get; set; }
    }

    public class TaskGuideListItemDTO
    {
        /// <summary>
        /// Returns Title, so string formatting and default list displays show the title; a null
        /// Title gives null.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }

        public string Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AttachedKeyword { get; set; }
        public bool EnableGuideSwitchTransfer { get; set; }
        public KeywordMatchEnum KeywordMatch { get; set; }

        public string ProcessStepEnumTypeId { get; set; }
    }
}
