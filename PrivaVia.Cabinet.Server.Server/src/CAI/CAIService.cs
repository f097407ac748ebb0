/*
 * Serves AI assistant requests, and every public call except PopulatePrompt first validates
 * access. Ask and AskStreaming resolve a stored prompt and merge the caller's parameters into it.
 * They then send the populated text, the prompt's DTO and a system name to the communication
 * service. Tune, PollStreaming and StopStreaming forward their arguments, TuneStreaming rebuilds
 * them with the system name, and Evaluate only writes to a dedicated log. Collaborators are
 * resolved from the object container on each property access, while one prompt handler is held per
 * service instance.
 */
using System;
using System.Text.RegularExpressions;

using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.CAI.Models;
using PrivaVia.Configuration;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Configuration;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CAI;
using PrivaVia.Product.F2.Common.CAI.Parameters;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
	public class CAIService : ICAIService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CAIService));
		private static readonly ILog F2AIAssistantLogger = LogManager.GetLogger("F2AIAssistantLogger");
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		/// <summary>
		/// Matches the literal placeholder #(AllMessagesTemp); the parentheses are escaped so they
		/// are not read as a regex group.
		/// </summary>
		private static readonly Regex AllChatMessagesTempMatch = new Regex(@"#\(AllMessagesTemp\)");


		private CAIPromptHandler PromptHandler { get; } = new CAIPromptHandler();
		private ICAIPromptsParser PromptParser => ObjectContainer.PrivaViaInstance.Resolve<ICAIPromptsParser>();
		private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
		private ICAIAuthenticationService CAIAuthenticationService => ObjectContainer.PrivaViaInstance.Resolve<ICAIAuthenticationService>();
		private ICAICommunicationService CAICommunicationService => ObjectContainer.PrivaViaInstance.Resolve<ICAICommunicationService>();

		public AIAskDTO Ask(CAIAskArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			var populateArgs = PopulatePrompt(args);
			var askArgs = new AIAskArgs(SystemName(), populateArgs.PopulatedPrompt);
			// populateArgs.Prompt is the DTO of the stored prompt model, sent alongside the
			// populated text.
			var dto = CAICommunicationService.HandleCAIRequest<AIAskArgs, AIAskDTO>(askArgs, "Ask", populateArgs.Prompt);
			return dto;
		}

		public AIAskStreamingDTO AskStreaming(CAIAskArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			var populateArgs = PopulatePrompt(args);
			var askArgs = new AIAskArgs(SystemName(), populateArgs.PopulatedPrompt);
			var dto = CAICommunicationService.HandleCAIRequest<AIAskArgs, AIAskStreamingDTO>(askArgs, "AskStreaming", populateArgs.Prompt);
			return dto;
		}
		public AIPollStreamingDTO PollStreaming(CAIPollStreamingArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			var response = CAICommunicationService.PollStreaming(args, "PollStreaming");
			return response;
		}
		public void StopStreaming(CAIStopStreamingArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			CAICommunicationService.StopStreaming(args, "StopStreaming");
		}

		public AITuneDTO Tune(AITuneArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			// Forwards the caller's AITuneArgs unchanged, unlike TuneStreaming, which rebuilds
			// them with this server's system name.
			var dto = CAICommunicationService.HandleCAIRequest<AITuneArgs, AITuneDTO>(args, "Tune", null);
			return dto;
		}

		public AITuneStreamingDTO TuneStreaming(CAITuneArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			var tuneArgs = new AITuneArgs(SystemName(), args.ConversationId, args.Prompt, args.History);
			var dto = CAICommunicationService.HandleCAIRequest<AITuneArgs, AITuneStreamingDTO>(tuneArgs, "TuneStreaming", null);
			return dto;
		}

		/// <summary>
		/// Only logs the rating with the current user's staff id and login description; nothing is
		/// sent to the communication service.
		/// </summary>
		public void Evaluate(CAIEvaluationArgs args)
		{
			CAIAuthenticationService.ValidateAccessToCAI();
			var userId = CurrentUserService.Context.CurrentUserInfo.StaffId;
			var loginDescription = CurrentUserService.Context.CurrentUserInfo.LoginDescription;
			F2AIAssistantLogger.DebugFormat("User {0}, {1} evaluation for RequestId={2} (ConversationId={3}): {4}", userId, loginDescription, args.RequestId, args.ConversationId, args.Evaluation);
		}

		/// <summary>
		/// Has no access check of its own; Ask and AskStreaming validate before calling it.
		/// </summary>
		public AIPopulatedPromptDTO PopulatePrompt(CAIAskArgs args)
		{
			var model = PromptHandler.Get(args.PromptId);

			// An unknown or unreadable prompt id is reported as access denied, so callers cannot
			// tell a missing prompt from a forbidden one.
			if (model == null)
			{
				Logger.Warn($"Attempt to fetch prompt with '{args.PromptId}' could not be resolved");
				throw new AccessDeniedException(_("You do not have access to the prompt or it has been deleted"));
			}

			// Standard prompts are stored with "-" as their text, so their real text comes from
			// the parser by context type and external id; custom prompts use the stored text.
			var unpopulatedPrompt = model.IsStandard 
				? PromptParser.GetPrompt(model.ContextType, model.ExternalId)
				: model.Prompt;

			if(string.IsNullOrEmpty(unpopulatedPrompt))
				throw new MissingResourceException(_("The chosen prompt is not valid"));

			unpopulatedPrompt = new CAIPromptMerger(unpopulatedPrompt).Merge(args.Parameters);
			
			return new AIPopulatedPromptDTO(PopulateChatPrompt(model, unpopulatedPrompt, args.Parameters), model.ToDTO()); 
		}

		/// <summary>
		/// Only chat prompts that contain the placeholder are expanded; every other prompt is
		/// returned as given.
		/// </summary>
		private static string PopulateChatPrompt(CAIPrompt model, string prompt, CAIPromptParameters caiParameters)
		{
			if (model.ContextType != AIContextType.Chat)
				return prompt;

			const string allMessagesTemp = "#(AllMessagesTemp)";
			if (!AllChatMessagesTempMatch.IsMatch(prompt))
				return prompt;

			// Chat prompts are expected to come with ChatPromptParameters; any other parameter
			// type makes this cast throw InvalidCastException.
			var chatParameters = (ChatPromptParameters) caiParameters;
			// The message budget is the maximum length minus the prompt text outside the
			// 18-character placeholder. For example, a maximum of 10000 and a 518-character prompt
			// gives 10000 - 500 = 9500.
			var maxLength = CAIAppSettings.CAIMaxPromptLength - (prompt.Length - allMessagesTemp.Length);
			chatParameters.GenerateAllMessages(maxLength);
			return AllChatMessagesTempMatch.Replace(prompt, chatParameters.AllMessages);
		}
		
		/// <summary>
		/// Concatenating null yields empty text, so a missing reader or setting leaves that side
		/// blank, and "-" alone when both are absent.
		/// </summary>
		private string SystemName()
		{
			var serverMetaConfigReader = ServerMetaUtils.GetServerMetaConfigReader();
			var customer = serverMetaConfigReader?.GetOptionalSetting("Customer");
			var environment = serverMetaConfigReader?.GetOptionalSetting("Environment");
			return customer + "-" + environment;
		}
	}
}
