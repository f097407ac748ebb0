/*
 * Localizes task guide texts by adding a per-guide context suffix before the lookup. It reports
 * texts that have no localization. It also packs action log messages as JSON holding a format, a
 * context and values, which TryDeserializeAndLocalize later unpacks and localizes. If the text
 * does not deserialize to such a message, that method falls back to localizing the raw text. The
 * app settings prefixed "TaskGuideVariable." are read once and exposed as a dictionary and as a
 * Hashtable copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.Configuration;
using PrivaVia.Log;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using CuttingEdge.Conditions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public static class TaskGuideUtility
{
    /// <summary>
    /// Bound to FileLocalizer.Default.Localize, and called in TryDeserializeAndLocalize both with a
    /// plain key and with a format plus arguments.
    /// </summary>
    private static LocalizeFormatDelegate @_ =
        new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

    private static readonly ILog Logger =
        LogManager.GetLogger(typeof(TaskGuideUtility));

    /// <summary>
    /// Filled once, when the type is initialized, so settings changed later are not picked up here.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, F2MergeableAppSetting>
        TaskGuideVariables =
            F2MergeableAppSetting<string>.GetAllAppSettingsWithPrefix(
                "TaskGuideVariable.");

    public static Hashtable GetTaskGuideVariables()
    {
        var hashtable = new Hashtable();
        foreach (var tuple in TaskGuideVariables)
            hashtable.Add(tuple.Key, tuple.Value);
        return hashtable;
    }

    public static string Localize(string text, string guideKey, bool localize)
    {
        return Localize(text, guideKey, localize, out bool _);
    }

    /// <summary>
    /// Returns the text unchanged with the flag false when localize is false, or the text is null
    /// or empty. Otherwise it appends the guide context, unless the text already has a context
    /// split position or ends with "{noloc}". For example, "Approve" with guide key "G1" is looked
    /// up as "Approve#TaskGuide_G1".
    /// </summary>
    private static string Localize(string text, string guideKey, bool localize,
        out bool localizationFailed)
    {
        localizationFailed = false;
        if (!(localize && text != null) || text == "") return text;

        var fullKey = text;
        if (!FileLocalizer.GetContextSplitPosition(text).HasValue &&
            !text.EndsWith("{noloc}"))
        {
            fullKey += LocalizationContext(guideKey);
        }

        var result = FileLocalizer.Default.LocalizedDetailedResult(fullKey);
        localizationFailed = !result.WasLocalized;
        return result.Result;
    }

    /// <summary>
    /// errorMessage stays null unless localization was requested and the lookup failed. whereIsThis
    /// is appended right after the closing quote, so the caller supplies any separator.
    /// </summary>
    public static void CheckForLocalization(string text, string guideKey,
        bool localize, bool shouldLog, out string errorMessage, string whereIsThis)
    {
        var unused = Localize(text, guideKey, localize, out var flag);
        errorMessage = null;
        // ReSharper disable once InvertIf
        if (localize && flag)
        {
            errorMessage = "Did not find a localization for text '" + text + "'" +
                           whereIsThis;
            if (shouldLog)
                Logger.Debug(errorMessage);
        }
    }

    /// <summary>
    /// The same suffix is used for the lookups in Localize and for the Context written by
    /// Serialize, so the two stay consistent only while both go through this method.
    /// </summary>
    public static string LocalizationContext(string guideKey)
    {
        return "#TaskGuide_" + guideKey;
    }

    /// <summary>
    /// Throws on a null or empty format or a null guide key. The values are stored raw and
    /// localized only when the message is read back.
    /// </summary>
    public static string Serialize(string formatString, string guideKey,
        params string[] values)
    {
        Condition.Requires(formatString, "formatString").IsNotNullOrEmpty();
        Condition.Requires(guideKey, "guideKey").IsNotNull();
        var str = LocalizationContext(guideKey);
        var logMessageModel = new ActionLogMessageModel
        {
            Format = formatString, Context = str, Values = values.ToList()
        };
        return JsonConvert.SerializeObject(logMessageModel);
    }

    /// <summary>
    /// JSON errors are collected by the handler and marked handled, so malformed text falls through
    /// to the plain path instead of throwing.
    /// </summary>
    public static string TryDeserializeAndLocalize(string text, bool localize)
    {
        var errors = new List<string>();
        var model = JsonConvert.DeserializeObject<ActionLogMessageModel>(text,
            new JsonSerializerSettings
            {
                Error = (_, args) =>
                {
                    errors.Add(args.ErrorContext.Error.Message);
                    args.ErrorContext.Handled = true;
                }
            });
        // On the model path each value is localized with the stored context plus "{noext}", then
        // passed as arguments to the localized format, whatever the localize flag says.
        if (errors.Count <= 0 && model != null && model.Format.HasValue())
        {
            var strArray = (from v in model.Values
                select @_(v + model.Context + "{noext}")).ToArray();
            return @_(model.Format, strArray);
        }

        // Non-model text is returned as is when localize is false; otherwise it is localized with
        // only "{noext}" appended.
        return !localize ? text : @_(text + "{noext}");
    }

    private const string NoExt = "{noext}";
}
