/*
 * Holds per-list view settings as F2UserListSettingsDTO and pane sizes as LayoutSettings. The
 * DTO's default constructor picks the Dossiers result type, shows the preview horizontally, sets
 * the case grid vertical and hides search fields. Its copy constructors clone every setting except
 * IsStandard, which only the two-argument form sets. LayoutSettings either takes the shared
 * default sizes or copies five sizes from an F2UserResultTypeSettings.
 */
using PrivaVia.Windows;
using System;
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class F2UserListSettingsDTO
    {
        #region Properties

        public string ListId { get; set; }

        public SearchResultType ResultType { get; set; }

        public bool PreviewVisible { get; set; }

        public PrivaViaOrientation PreviewOrientation { get; set; }

        public PrivaViaOrientation CaseGridOrientation { get; set; }

        public bool IsStandard { get; set; }

        public bool ShowSearchFields { get; set; }

        /// <summary>
        /// This is nullable, but the default constructor starts it at DateTime.MinValue, not null.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
        #endregion

        /// <summary>
        /// ListId stays null and IsStandard stays false.
        /// </summary>
        public F2UserListSettingsDTO()
        {
            ResultType = SearchResultType.Dossiers;
            PreviewVisible = true;
            PreviewOrientation = PrivaViaOrientation.Horizontal;
            CaseGridOrientation = PrivaViaOrientation.Vertical;
            ShowSearchFields = false;
            LastUpdated = DateTime.MinValue;
        }

        /// <summary>
        /// Copies every member except IsStandard, which stays false. A null copy throws
        /// NullReferenceException.
        /// </summary>
        public F2UserListSettingsDTO(F2UserListSettingsDTO copy)
        {
            ListId = copy.ListId;
            ResultType = copy.ResultType;
            PreviewVisible = copy.PreviewVisible;
            PreviewOrientation = copy.PreviewOrientation;
            CaseGridOrientation = copy.CaseGridOrientation;
            ShowSearchFields = copy.ShowSearchFields;
            LastUpdated = copy.LastUpdated;
        }

        /// <summary>
        /// Runs the copy first and then sets IsStandard, so the flag can differ from the source's
        /// value.
        /// </summary>
        public F2UserListSettingsDTO( F2UserListSettingsDTO copy, bool isStandard)
            : this(copy)
        {
            IsStandard = isStandard;
        }
    }

    public class LayoutSettings
    {
        #region Constructors

        public LayoutSettings()
        {
            CaseGridWidth = F2UserSettingsDefaultSizes.CaseGridWidth;
            CaseGridHeight = F2UserSettingsDefaultSizes.CaseGridHeight;
            PreviewWidth = F2UserSettingsDefaultSizes.PreviewWidth;
            PreviewHeight = F2UserSettingsDefaultSizes.PreviewHeight;
            SearchCriteriaHeight = F2UserSettingsDefaultSizes.SearchCriteriaHeight;
        }


        /// <summary>
        /// Takes the sizes as they are, with no fallback to the defaults for zero values.
        /// </summary>
        public LayoutSettings(F2UserResultTypeSettings f2UserResultTypeSettings)
        {
            CaseGridWidth = f2UserResultTypeSettings.CaseGridWidth;
            CaseGridHeight = f2UserResultTypeSettings.CaseGridHeight;
            PreviewWidth = f2UserResultTypeSettings.PreviewWidth;
            PreviewHeight = f2UserResultTypeSettings.PreviewHeight;
            SearchCriteriaHeight = f2UserResultTypeSettings.SearchCriteriaHeight;
        }
        #endregion

        #region Properties

        public int CaseGridWidth { get; set; }

        public int CaseGridHeight { get; set; }

        public int PreviewWidth { get; set; }

        public int PreviewHeight { get; set; }

        public int SearchCriteriaHeight { get; set; }
        #endregion
    }
}
