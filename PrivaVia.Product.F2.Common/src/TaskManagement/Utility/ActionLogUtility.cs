/*
 * Converts a TaskGuideLogType into a fixed string key with one extension method built on a switch,
 * so callers can write logType.TaskGuideLogTypeToString().
 */
using System;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility;

/// <summary>
/// Maps log types to the localization keys of their names.
/// </summary>
public static class ActionLogUtility
{
    private static LocalizeFormatDelegate @_ =
        new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

    public static string TaskGuideLogTypeToString(this TaskGuideLogType logType)
    {
        switch (logType)
        {
            // Action and Execute map to different keys, "ExecuteActionActionLog" and
            // "ExecuteActionLog", so a change to one must not touch the other.
            case TaskGuideLogType.Action:
                return "ExecuteActionActionLog"; 
            case TaskGuideLogType.Save:
                return "SaveActionLog";
            case TaskGuideLogType.Webpush:
                return "WebpushActionLog";
            case TaskGuideLogType.Execute:
                return "ExecuteActionLog";
            case TaskGuideLogType.Complete:
                return "CompleteActionLog";            
            // The key spells "Uncomplete" with a lower-case c, unlike the enum member.
            case TaskGuideLogType.UnComplete:
                return "UncompleteActionLog";      
            case TaskGuideLogType.AsyncWebpush:
                return "AsyncWebpushActionLog";     
            // This key ends in "Log" rather than "ActionLog", unlike the others.
            case TaskGuideLogType.DeleteReplyKey:
                return "DeleteReplyKeyLog";
            // Any unmapped log type gives an empty string, not an exception.
            default:
                return "";
        }
    }
}
