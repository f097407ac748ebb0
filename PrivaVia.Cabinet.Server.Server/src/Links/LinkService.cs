/*
 * Builds link suggestions for a typed prompt by running up to four searches (parties, dossiers,
 * cases and documents) and joining their results in that order. Each search runs only when its
 * flag is set in the requested types, returns at most five hits and runs inside its own APM span
 * tagged with the prompt. A prompt that starts with a localized prefix and a colon is narrowed to
 * one type and loses that prefix before the searches run.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.Links;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.APM;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Case;

namespace PrivaVia.Cabinet.Server.Server.Links
{
    public sealed class LinkService : ILinkService
    {

        public GetLinkSuggestionsDTO GetLinkSuggestions(GetLinkSuggestionArgs args)
        {
            var linkSuggestions = new List<GetLinkSuggestionDTO>();

            // A null prompt or one shorter than three characters returns an empty list without
            // searching. For example, "ab" gives no suggestions.
            if (string.IsNullOrEmpty(args.Prompt) || args.Prompt.Length < 3)
            {
                return new GetLinkSuggestionsDTO(linkSuggestions);
            }

            // This must run before the flag checks, because it can overwrite args.Types and
            // args.Prompt in place, which also changes the caller's args object.
            TrySetTypeFromPrompt(args);

            if (args.Types.HasFlag(F2LinkTypes.Party))
            {
                using (APMGlobal.ExecuteInAPMSpan("LinkSuggestions: party search", "links", (nameof(args.Prompt), args.Prompt)))
                {
                    // An asterisk wildcard is appended to the prompt for the party search across
                    // all fields.
                    var partyArgs = new EsdhPartySearchArguments
                    {
                        AllFields = $"{args.Prompt}*",
                        MembershipSelection = EsdhPartySearchArguments.UserMembershipSelectionType.All,
                        ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users | EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations | EsdhPartySearchArguments.ResultObjectType.ExternalParties
                    };
                    // Parties without a DocId are dropped because the suggestion needs that id, so
                    // fewer than five party suggestions can come back.
                    var parties = EsdhPartyHandler.Search(partyArgs, 5, CurrentUserService.Context.CurrentUserInfo)
                        .Where(p => p.DocId.HasValue)
                        .Select(p => new GetPartyLinkSuggestionDTO(p.LongName, p.DocId.Value, p.ToPartyCategory()));
                    linkSuggestions.AddRange(parties);
                }
            }

            if (args.Types.HasFlag(F2LinkTypes.Dossier))
            {
                using (APMGlobal.ExecuteInAPMSpan("LinkSuggestions: dossier search", "links", (nameof(args.Prompt), args.Prompt)))
                {
                    // The title search is limited to dossier titles, with the same trailing
                    // wildcard.
                    var dossierArgs = new F2DossierSearchArguments
                    {
                        Title = $"{args.Prompt}*",
                        TitleTypeSearch = TitleTypesSearch.Dossiers
                    };
                    var dossiers = new F2DossierHandler().Search(dossierArgs, 5).Dossiers
                        .Select(d => new GetLinkSuggestionDTO(d.Title, d.NodeId, F2LinkTypes.Dossier));
                    linkSuggestions.AddRange(dossiers);
                }
            }

            if (args.Types.HasFlag(F2LinkTypes.Case))
            {
                using (APMGlobal.ExecuteInAPMSpan("LinkSuggestions: case search", "links", (nameof(args.Prompt), args.Prompt)))
                {
                    // The search is capped at five; the meaning of the third argument is up to
                    // SimpleCaseHandler.
                    var cases = new SimpleCaseHandler().SimpleCaseSearch(args.Prompt, 5, true)
                        .Select(c => new GetLinkSuggestionDTO(c.F2CaseTitle, c.NodeId, F2LinkTypes.Case));
                    linkSuggestions.AddRange(cases);
                }
            }
            
            if (args.Types.HasFlag(F2LinkTypes.Document))
            {
                using (APMGlobal.ExecuteInAPMSpan("LinkSuggestions: document search", "links", (nameof(args.Prompt), args.Prompt)))
                {
                    var documents = new Documents.DocumentService().SimpleDocumentSearch(args.Prompt, 5)
                        .Select(d => new GetLinkSuggestionDTO(d.Title, d.NodeId, F2LinkTypes.Document));
                    linkSuggestions.AddRange(documents);
                }
            }


            return new GetLinkSuggestionsDTO(linkSuggestions);
        }

        private static void TrySetTypeFromPrompt(GetLinkSuggestionArgs args)
        {
            // On a match, the types are replaced by the single related type, and the prefix, colon
            // and surrounding whitespace are cut away. For example, with a prefix "case", the
            // prompt "case: budget" becomes type Case and prompt "budget".
            bool TrySetType(string prefix, F2LinkTypes relatedType)
            {
                if (!args.Prompt.StartsWith(prefix + ":")) return false;
                args.Types = relatedType;
                args.Prompt = args.Prompt.Substring(prefix.Length + 1).Trim();
                return true;
            }
            // Prefixes are tried in this order and the first match wins. The check uses
            // StartsWith(string), which is case- and culture-sensitive.
            if (TrySetType(_("dossierPrefix#Links"), F2LinkTypes.Dossier)) return;
            if (TrySetType(_("casePrefix#Links"), F2LinkTypes.Case)) return;
            if (TrySetType(_("documentPrefix#Links"), F2LinkTypes.Document)) return;
            if (TrySetType(_("partyPrefix#Links"), F2LinkTypes.Party)) return;
        }

        /// <summary>
        /// A localization delegate that looks up the prefix strings by key.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container when the service is constructed, and supplies the current
        /// user's info to the party search.
        /// </summary>
        private ICurrentUserService CurrentUserService { get; } = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    }
}
