/*
 * Carries a whole task guide. This includes layout XML, party and involved parties, setup, field
 * data, process, variables, layout actions, state validators, logs, UI configuration and rendering
 * flags. The static helper builds expression-converter settings from the shared
 * TaskManagement_UseOldEnumHandling setting. SetTask hands a task on to the process.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Castle;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public static class TaskGuideExpressionConversion
    {
        /// <summary>
        /// Resolves ISharedSettingsService from the container on every read rather than once, and
        /// applies its old-enum flag to the default settings.
        /// </summary>
        public static ExpressionConverterSettings TaskGuideExpressionConverterSettings =>
            ExpressionConverterSettings.Default.WithUseOldEnumHandling(ObjectContainer.Instance
                .Resolve<ISharedSettingsService>().TaskManagement_UseOldEnumHandling);
    }


    public class TaskGuideDTO
    {
        public long Id { get; set; }
        public string TaskGuideKey { get; set; }
        public string Title { get; set; }

        public XmlSerializableDictionaryWrapper<long?> XamlIds { get; set; }
        public bool UsePregeneratedXaml { get; set; }

        public string HeaderLayoutXml { get; set; }
        public string BodyLayoutXml { get; set; }
        public string SideBarXml { get; set; }
        public string InfoFieldsXml { get; set; }

        public PartyDTO Party { get; set; }
        public InvolvedPartiesDTO InvolvedPartiesDTO { get; set; }
        public SetupDTO Setup { get; set; }
        public FieldsDataDTO FieldsData { get; set; }
        /// <summary>
        /// TaskGuideUIConfigDTO has a property of the same name; the two are separate, and neither
        /// is copied to the other here.
        /// </summary>
        public bool RubyScriptsExpectFieldValuesAsStrings { get; set; }

        public ProcessDTO Process { get; set; }

        public string OwnerProjectName { get; set; }
        public string OwnerModuleName { get; set; }

        public TaskGuideVarDTO[] Vars { get; set; }

        public LayoutActionDTO[] LayoutActions { get; set; }

        public StateValidatorDTO[] StateValidators { get; set; }

        public List<ActionLogEntryDTO> TaskGuideLogs { get; set; }

        public bool AllowVariantIdentifiersInVariants { get; set; }

        public TaskGuideUIConfigDTO GuideUIConfig { get; set; }
        public LayoutVersionEnum LayoutVersion { get; set; }

		public bool Localize { get; set; }
        
        public bool HideTaskCompletion { get; set; }

        public bool HideProgressBar { get; set; }
        
        public string TabHeaderText { get; set; }

        /// <summary>
        /// Nullable, so an unset theme stays distinct from every enum value.
        /// </summary>
        public TaskGuideThemeEnum? Theme { get; set; }

        public TextRenderingEngine TextRenderingEngine { get; set; }

		public bool AddWritableToReadOnly { get; set; }

        public bool DocumentDefaultReadonly { get; set; }

        public List<string> FormKeys { get; set; }

        public bool RemoveIllegalCharacters { get; set; } // false => Keep Illegal Characters

        public bool ValidateIllegalCharacters { get; set; } // true => Enable Validation

        public bool HasOnTaskGuideLoadAutomations { get; set; }

        public F2CaseDTO F2Case { get; set; }

        /// <summary>
        /// Delegates to Process, so Process must be set before a task is assigned.
        /// </summary>
        public void SetTask(TaskDTO task)
        {
            Process.SetTask(task);
        }
    }
}
