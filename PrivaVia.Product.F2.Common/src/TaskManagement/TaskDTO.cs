/*
 * Adds the common task content to a guide item. This covers description and introduction with
 * merge-text and presence helpers, data source and icon settings, the note reference and text, and
 * debug items. It also holds validation lists for completing, uncompleting and saving field data.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskDTO : TaskGuideItemDTO
   {
	    public string TaskTypeName { get; set; }
		public bool IsComplete { get; set; }

		public string Description { get; set; }
		public string DescriptionMergeText => Description;
		public Document[] DescriptionDocuments { get; set; }

	    /// <summary>
	    /// False for null, empty or whitespace-only text such as "  "; HasIntroduction follows the
	    /// same rule.
	    /// </summary>
	    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

		public string Introduction { get; set; }
	    public string IntroductionMergeText => Introduction;
	    public bool HasIntroduction => !string.IsNullOrWhiteSpace(Introduction);
		
        public string DataSourceVariable { get; set; }
        public string DataSourceRecordType { get; set; }
        public string IconDefinition { get; set; }

        public string NoteId { get; set; }
        public string NotePassKey { get; set; }

        public string Notes { get; set; }
        public int? NotesVersion { get; set; }

        public List<RubyDebugItemDTO> RubyDebug { get; set; }

        public List<StateValidationDTO> CompleteTaskValidations { get; set; }
        public List<StateValidationDTO> UncompleteTaskValidations { get; set; }

        public List<StateValidationDTO> SaveFieldDataValidations { get; set; }
	}
}
