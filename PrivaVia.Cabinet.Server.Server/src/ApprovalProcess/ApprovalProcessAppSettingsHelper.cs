/*
 * Fills merge data with one boolean field per configured user label, saying whether the given
 * login has that label in the MergeFieldUserLabels setting; the hide_steps field is always
 * written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrivaVia.Linq;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public static class ApprovalProcessAppSettingsHelper
    {

        internal static string UserLabelHideSteps => "hide_steps";


        public static string UserLabelHideStepsMergeField => GetUserLabelMaskMergeField(UserLabelHideSteps);

        public static string GetUserLabelMaskMergeField(string label)
        {
            return "currentuser_has_label_" + label;

        }


        public static void AddUserLabelsMergeData(Hashtable mergeData, string userLogin)
        {

            var hasFound = ApprovalProcessAppSettings.MergeFieldUserLabels.Value.TryGetValue(userLogin, out var labelsArray);
            HashSet<string> labelsHashSet = hasFound ? labelsArray.ToHashSet(StringComparer.OrdinalIgnoreCase) : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Set even when no user has hide_steps configured, so the field always exists.
            mergeData[UserLabelHideStepsMergeField] = labelsHashSet.Contains(UserLabelHideSteps, StringComparer.OrdinalIgnoreCase);

            // Every label configured for any user gets a field; for settings a:[X], b:[Y] and
            // login a, X is true and Y false. Matching ignores case.
            var allLabels = ApprovalProcessAppSettings.MergeFieldUserLabels.Value.Values.Flatten().ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var label in allLabels)
            {
                var labelFound = labelsHashSet.Any(userLabel => StringComparer.OrdinalIgnoreCase.Equals(userLabel, label));
                mergeData[GetUserLabelMaskMergeField(label)] = labelFound;
            }
                
        }

    }
}
