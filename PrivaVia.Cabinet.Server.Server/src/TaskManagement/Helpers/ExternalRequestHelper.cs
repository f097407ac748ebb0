/*
 * Builds outgoing HTTP requests for external (web push) calls and gathers the input values sent
 * with them. CreateRequest merges task guide variables into the URL and places args in the query
 * string for GET or in the JSON body for POST. It also forwards the trace context and, when a
 * secret is given, adds a short-lived JWT bearer header built by BuildAuthorizationHeader.
 * GetInputValues resolves each input definition against the promoted list record, the case fields,
 * the calculated variables and the case lists, giving flat inputs and per-row list inputs.
 * ParameterValueToString renders single values in a culture-invariant form.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.ErrorHandling;
using PrivaVia.JWT;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.Variants;
using PrivaVia.Security;
using PrivaVia.StringUtility;
using CuttingEdge.Conditions;
using log4net;
using Macaroons;
using Ramone;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Instance;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
    public static class ExternalRequestHelper
    {
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(ExternalRequestHelper));


        //
        //  Create a web push requests
        //

        public static string MergeUrl(string url)
        {
            Condition.Requires(url, "url").IsNotNullOrEmpty();
            // URL placeholders are filled from the current task guide variables, and null values
            // are requested as empty strings.
            return TextMerge.Merge(
                url,
                TaskGuideUtility.GetTaskGuideVariables(),
                new TextMergeSettings { NullValuesAsEmptyString = true }
            );
        }

        public static Request CreateRequest(string url, string secret, string method, object args, string receiver, string language = null)
        {
            Condition.Requires(url, "url").IsNotNullOrEmpty();
            Condition.Requires(method, "method").IsNotNullOrEmpty();
            // The merged URL is kept because it also serves as the token's subject and audience
            // when no receiver is given.
            var mergedUrl = MergeUrl(url);
            var uri = UriFactory.New(mergedUrl, "external request");
            // Upper-casing lets the GET and POST checks match any casing, so "post" is treated as
            // "POST". For any other method, args are attached neither as query parameters nor as a
            // body.
            method = method.ToUpper();
            if (method == "GET")
                uri = uri.AddQueryParameters(args);

            var req = new Request(uri)
                .AsJson()
                .Accept(MediaType.ApplicationJson)
                .Method(method);
            if (method == "POST")
                req = req.Body(args);

            if (language != null)
                req.Header("Accept-language", language);

            // Reads traceparent from the log4net logical thread context so the outgoing call
            // carries the current trace id. If the property is absent, no header is added.
            var traceparent = log4net.LogicalThreadContext.Properties["traceparent"]?.ToString();
            if (traceparent != null)
                req.Header("traceparent", traceparent);

            // An Authorization header is added only for a non-empty secret. The key is disposed
            // when this block ends, after the header string has been built from it.
            if (!string.IsNullOrEmpty(secret))
            {
                using var key = CryptoKeyLoader.LoadKey(secret);
                var authorizationHeader = BuildAuthorizationHeader(mergedUrl, key, receiver);
                req
                    .AsJson()
                    .Header("Authorization", authorizationHeader);
            }
            return req;
        }

        /// <summary>
        /// Both out arrays are always assigned. When inputs is null, they are empty and no case or
        /// variable data is loaded.
        /// </summary>
        public static void GetInputValues(
            ExternalRequestInputDefinition[] inputs,
            TaskGuideInstance taskGuideInstance,
            TaskGuide taskGuide,
            Guid? recordGuid,
            // Data specified by the web push call
            out ExternalRequestInput[] fields,
            out ExternalRequestListInput[] listFields)
        {
            var caseId = taskGuideInstance.CaseNodeId;
            var fieldsList = new List<ExternalRequestInput>();
            var listFieldsList = new List<ExternalRequestListInput>();
            if (inputs != null)
            {
                var tmService = new TaskManagementService();
                Dictionary<string, List<IVarScopeInstance>> varScopes;
                IReadOnlyDictionary<string, VarInstance> vars;
                IReadOnlyDictionary<string, VarInstance> recordVars = null;
                ExtensionRecordDTO caseInfo = null;
                ExtensionRow promotedRecord = null;
                // One caching namer is shared by every expression input in this call.
                var varNamer = VarNamer.CreateCachingVarNamer();
                try
                {
                    var _case = new CaseService().VerifyAccessToCase(caseId, CaseService.AccessTypeEnum.Read);
                    var infoFields = new TaskGuideFields.TaskGuideFieldsService()
                        .GetInfoFieldsFromId(taskGuide.InfoFieldsXml_Id);
                    // Calculates every variable value for this task guide instance together with
                    // the case field data it came from.
                    var varCalculationEnvironment = tmService.GetAllVarValuesWithEnvironment(
                        _case, taskGuideInstance.Id, taskGuide, null, null,
                        false, false, false, false, false,
                        infoFields: infoFields, useLock: false);
                    varScopes = varCalculationEnvironment.VarValues;
                    caseInfo = varCalculationEnvironment.FieldsDataDTO.Data;
                    // The scope keyed by string.Empty is read as the top-level variable set.
                    // Single throws unless that scope holds exactly one instance.
                    vars = varScopes[string.Empty].Single();
                    if (recordGuid.HasValue)
                    {
                        // An external request can only be linked to one list record, so we know the variable environment of that
                        // record will not change during the execution of the external request, we therefore do not recalculate
                        // it.
                        promotedRecord = varCalculationEnvironment.FieldsDataDTO.GetRowOrNullById(recordGuid.Value);
                        if (promotedRecord != null)
                        {
                            var recordName = promotedRecord.Name;
                            // List scopes are keyed by list name with one instance per row, so
                            // Position - 1 picks the row's scope: Position 3 gives index 2. An
                            // index out of range leaves recordVars null.
                            if (varScopes.TryGetValue(recordName, out var recordScopes))
                                recordVars = recordScopes.ElementAtOrDefault(promotedRecord.Position - 1);
                        }
                    }
                }
                catch (MissingResourceException)
                {
                    // When a resource is missing, the variable sets are empty and caseInfo and
                    // promotedRecord stay null. As a result, only literal Text inputs and inputs
                    // with no field name produce values.
                    varScopes = new Dictionary<string, List<IVarScopeInstance>>();
                    vars = new Dictionary<string, VarInstance>();
                    recordVars = null;
                }
                // Each input is resolved by the first option it has: Expression, then Text, then
                // an empty FieldName sent as null, and otherwise a field name lookup.
                foreach (var input in inputs)
                {
                    if (!string.IsNullOrEmpty(input.Expression))
                    {
                        // An expression is reduced to a variable name and resolved only against
                        // variables, never against fields.
                        var fieldName = varNamer.GetVarNameFromString(input.Expression,
                            new List<string>());

                        var arg = TryGetVar(fieldName, input.ServiceParameter, vars, recordVars);
                        if (arg != null)
                            fieldsList.Add(arg);
                        else
                            Logger.Warn($"Expression '{input.Expression}' in WebPush input ignored.");
                    }
                    else if (!string.IsNullOrEmpty(input.Text))
                    {
                        var arg = new ExternalRequestInput { Name = input.ServiceParameter, Value = input.Text };
                        fieldsList.Add(arg);
                    }
                    else if (string.IsNullOrEmpty(input.FieldName))
                    {
                        // An input with no expression, text or field name still sends its
                        // parameter, with a null value.
                        fieldsList.Add(new ExternalRequestInput
                        {
                            Name = input.ServiceParameter,
                            Value = null
                        });
                    }
                    else
                    {
                        // Lookup order is promoted record or case field first, then record or
                        // global variable, then case list. The first hit wins and continue skips
                        // the rest, while a name that matches nothing is logged and left out.
                        var field = TryGetField(input.FieldName, input.ServiceParameter, caseInfo, promotedRecord);
                        if (field != null)
                        {
                            fieldsList.Add(field);
                            continue;
                        }

                        var v = TryGetVar(input.FieldName, input.ServiceParameter, vars, recordVars);
                        if (v != null)
                        {
                            fieldsList.Add(v);
                            continue;
                        }

                        var list = TryGetListField(input.FieldName, input.ServiceParameter, caseInfo, varScopes);
                        if (list != null)
                        {
                            listFieldsList.Add(list);
                            continue;
                        }
                        Logger.Warn($"Unknown field or variable '{input.FieldName}' in WebPush input ignored.");
                    }
                }
            }

            fields = fieldsList.ToArray();
            listFields = listFieldsList.ToArray();
        }

        /// <summary>
        /// The record's own columns take precedence over the built-in names. Builtin_RecordId
        /// yields the row Id and Builtin_Counter yields its Position, both passed unconverted.
        /// </summary>
        private static ExternalRequestInput TryGetFieldFromPromotedRecord(string fieldName, string serviceParameter, ExtensionRow? promotedRecord)
        {
            if (promotedRecord != null)
            {
                if (promotedRecord.ContainsKey(fieldName))
                    return new ExternalRequestInput
                    {
                        Name = serviceParameter,
                        Value = promotedRecord[fieldName]
                    };
                if (fieldName == "Builtin_RecordId")
                    return new ExternalRequestInput
                    {
                        Name = serviceParameter,
                        Value = promotedRecord.Id
                    };

                if (fieldName == "Builtin_Counter")
                    return new ExternalRequestInput
                    {
                        Name = serviceParameter,
                        Value = promotedRecord.Position
                    };
            }

            return null;
        }

        /// <summary>
        /// Checks the promoted record first and then the case record. It returns null when caseInfo
        /// is null or the name is in neither.
        /// </summary>
        private static ExternalRequestInput TryGetField(string fieldName, string serviceParameter, ExtensionRecordDTO caseInfo, ExtensionRow? promotedRecord)
        {
            var field = TryGetFieldFromPromotedRecord(fieldName, serviceParameter, promotedRecord);
            if (field != null)
                return field;
            if (caseInfo != null && caseInfo.Record.ContainsKey(fieldName))
            {
                return new ExternalRequestInput
                {
                    Name = serviceParameter,
                    Value = caseInfo.Record[fieldName]
                };
            }


            return null;
        }

        /// <summary>
        /// Record-scope variables shadow global variables with the same name.
        /// </summary>
        private static ExternalRequestInput TryGetVar(string fieldName, string serviceParameter, IReadOnlyDictionary<string, VarInstance> globalVars, IReadOnlyDictionary<string, VarInstance> recordVars)
        {
            if (recordVars != null && recordVars.TryGetValue(fieldName, out var variable))
            {
                return new ExternalRequestInput
                {
                    Name = serviceParameter,
                    Value = variable.Value
                };
            }

            if (globalVars.TryGetValue(fieldName, out variable))
            {
                return new ExternalRequestInput
                {
                    Name = serviceParameter,
                    Value = variable.Value
                };
            }
            return null;
        }

        /// <summary>
        /// Looks the list up by name among the case lists. With a matching variable scope, Zip
        /// pairs each row with its scope by order and stops at the shorter sequence, so 5 rows with
        /// 4 scopes yield 4 entries. Without a scope, each row carries only its fields and record
        /// id.
        /// </summary>
        private static ExternalRequestListInput TryGetListField(string fieldName, string serviceParameter, ExtensionRecordDTO caseInfo, Dictionary<string, List<IVarScopeInstance>> varScopes)
        {
            if (caseInfo == null)
                return null;
            // Is it a list?
            var list = caseInfo.Lists.FirstOrDefault(l => l.Name == fieldName);
            if (list != null)
            {
                if (varScopes.TryGetValue(fieldName, out var vars))
                {
                    return new ExternalRequestListInput
                    {
                        Name = serviceParameter,
                        Values = list.Rows
                            .Zip(vars, (r, v) => GetRowFieldsAndVars(r, v.Values).ToArray())
                            .ToArray()
                    };
                }
                return new ExternalRequestListInput
                {
                    Name = serviceParameter,
                    Values = list.Rows.Select(r => GetRowFieldsAndVars(r, Enumerable.Empty<VarInstance>()).ToArray())
                        .ToArray()
                };
            }
            return null;
        }

        /// <summary>
        /// Each row becomes its fields, then its non-anonymous variables, and finally
        /// Builtin_RecordId with the Id converted to a string.
        /// </summary>
        private static IEnumerable<ExternalRequestInput> GetRowFieldsAndVars(ExtensionRow row, IEnumerable<VarInstance> vars) =>
            row.GetFields().Select(GetRowField)
                .Concat(vars.Where(v => !v.Var.IsAnonymous).Select(GetRowVar))
                .Concat(new ExternalRequestInput[] { new() { Name = "Builtin_RecordId", Value = row.Id.ToString() } });

        private static ExternalRequestInput GetRowField(ExtensionField field) => new()
        {
            Name = field.Name,
            Value = field.Value
        };

        private static ExternalRequestInput GetRowVar(VarInstance variable) => new()
        {
            Name = variable.Var.Name,
            Value = variable.Value
        };


        /// <summary>
        /// DateTime uses the round-trip "o" format, and decimal and double use invariant culture,
        /// so 1.5 becomes "1.5" and never "1,5". A bool becomes "true" or "false", null stays null,
        /// and anything else uses its own ToString.
        /// </summary>
        public static string ParameterValueToString(object value) =>
            value switch
            {
                DateTime dtValue => dtValue.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                decimal decValue => decValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                double doubleValue => doubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                bool boolValue => boolValue.ToString().ToLower(),
                null => null,
                _ => value.ToString()
            };

        //
        //  Create authorization JWT for the webhook
        //

        static string BuildAuthorizationHeader(string mergedUrl, ICryptoKey key, string receiver)
        {
            // The issuer comes from app settings. The second and third payload arguments both use
            // receiver, falling back to the merged URL, and the time span is two minutes.
            string issuer = TaskManagementAppSettings.WebPushAuthorizationTokenIssuer;
            var payload = JwtUtility.GenerateBasicPayload(issuer, receiver ?? mergedUrl, receiver ?? mergedUrl, TimeSpan.FromMinutes(2));
            return JwtUtility.GenerateBearerHeader(payload, key);
        }
    }
}
