/*
 * Configures a Ramone codec manager for this service's resource and argument types and adds an
 * OAuth2 token exchange based on a session id. RegisterCodecs maps each resource type to an XML or
 * JSON codec under a media type. It maps each argument type to a form-urlencoded, multipart, XML
 * or JSON writer. Two nested codecs let a request typed as a base class return the concrete
 * subclass named by the root element. RegisterCodecs also replaces the global XmlConfiguration
 * reader settings, so it affects every XML read made through Ramone after the call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Xml;
using Ramone.OAuth2;
using PrivaVia.F2.Rest.Interface.Extensions;
using PrivaVia.F2.Rest.Interface.Notes;
using PrivaVia.F2.Rest.Interface.Chats;
using PrivaVia.F2.Rest.Interface.Parties;
using PrivaVia.F2.Rest.Interface.Cases;
using PrivaVia.F2.Rest.Interface.Documents;
using PrivaVia.F2.Rest.Interface.SecurityGroups;
using PrivaVia.F2.Rest.Interface.Matters;
using PrivaVia.F2.Rest.Interface.MergeFields;
using PrivaVia.F2.Rest.Interface.Meetings;
using PrivaVia.F2.Rest.Interface.Fields;
using PrivaVia.F2.Rest.Interface.BOM;
using System.Collections.Specialized;
using PrivaVia.F2.Rest.Interface.DistributedRequisitions;
using PrivaVia.F2.Rest.Interface.Collections;
using PrivaVia.F2.Rest.Interface.EnumerationItems;
using PrivaVia.F2.Rest.Interface.Approvals;
using PrivaVia.F2.Rest.Interface.OAuth;
using PrivaVia.F2.Rest.Interface.TaskManagement;
using PrivaVia.F2.Rest.Interface.MailImport;
using PrivaVia.F2.Rest.Interface.SubmissionEventLog;

using Party = PrivaVia.F2.Rest.Interface.Parties.Party;
using Field = PrivaVia.F2.Rest.Interface.Fields.Field;

namespace PrivaVia.F2.Rest.Interface
{
	/// <summary>
	/// Registers casefile specific codecs.
	/// </summary>
	public static class F2RestService
	{
		public static void RegisterCodecs(ICodecManager cm)
		{
			// Ignore makes the reader skip DTDs instead of throwing. With CheckCharacters false,
			// characters that are invalid in XML pass through without reader errors.
			XmlConfiguration.XmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, CheckCharacters = false };

			// MergeFieldBase uses the custom codec, so a response requested as the base type
			// decodes to MergeField or MergeFieldOccurrences, depending on its root element.
			cm.AddCodec<MergeFieldBase, MergeFieldXmlCodec>(RestConstants.CaseFileMediaType);
			cm.AddXml<MergeFieldList>(RestConstants.CaseFileMediaType);

			// The same type is registered under two literal media types, so a response labelled
			// with either one decodes to SecurityGroupItem.
			cm.AddXml<SecurityGroupItem>((MediaType)"application/vnd.privavia.casefile+xml");
			cm.AddXml<SecurityGroupItem>((MediaType)"application/vnd.privavia.securitygroup+xml");

			cm.AddXml<Case>(RestConstants.CaseFileMediaType);
			cm.AddXml<Matter>(RestConstants.CaseFileMediaType);
			cm.AddXml<Document>(RestConstants.CaseFileMediaType);
			cm.AddXml<UploadValidation>(RestConstants.CaseFileMediaType);
			// Upload validation has an XML form under the case-file type and a separate JSON type
			// under a JSON media type.
			cm.AddJson<UploadValidation_JSON>((MediaType)"application/vnd.privavia.casefile+json");
			cm.AddXml<CaseStructure>(RestConstants.CaseFileMediaType);
			cm.AddXml<MatterStructure>(RestConstants.CaseFileMediaType);

			// Party gets the subclass-selecting codec instead of a plain XML codec, for the same
			// reason as MergeFieldBase.
			cm.AddCodec<Party, PartyXmlCodec>(RestConstants.CaseFileMediaType);
			cm.AddXml<SubParties>((MediaType)"application/vnd.privavia.casefile.collection+xml");
			cm.AddXml<User>(RestConstants.CaseFileMediaType);
			cm.AddXml<Organization>(RestConstants.CaseFileMediaType);
			cm.AddXml<External>(RestConstants.CaseFileMediaType);
			cm.AddXml<DistributionList>(RestConstants.CaseFileMediaType);
			cm.AddXml<Team>(RestConstants.CaseFileMediaType);
			cm.AddXml<PartyList>(RestConstants.CaseFileMediaType);

			cm.AddXml<Field>(RestConstants.CaseFileMediaType);
			cm.AddXml<FieldList>(RestConstants.CaseFileMediaType);

			cm.AddXml<Meeting>(RestConstants.CaseFileMediaType);

			cm.AddXml<ExtensionDataList>(RestConstants.CaseFileMediaType);
			cm.AddXml<ExtensionData>(RestConstants.CaseFileMediaType);
			cm.AddXml<RecordSet>(RestConstants.CaseFileMediaType);
			cm.AddXml<Record>(RestConstants.CaseFileMediaType);
			cm.AddXml<UpdateListResult>(RestConstants.CaseFileMediaType);
			cm.AddXml<List>(RestConstants.CaseFileMediaType);

			cm.AddXml<NoteBase>(RestConstants.CaseFileMediaType);
			cm.AddXml<MatterNote>(RestConstants.CaseFileMediaType);
			cm.AddXml<CaseNote>(RestConstants.CaseFileMediaType);
			cm.AddXml<NoteList>(RestConstants.CaseFileMediaType);

			cm.AddXml<Chat>(RestConstants.CaseFileMediaType);
			cm.AddXml<ChatList>(RestConstants.CaseFileMediaType);

			cm.AddXml<CaseRelationList>(RestConstants.CaseFileMediaType);
			cm.AddXml<BOMCase>(RestConstants.CaseFileMediaType);
			cm.AddXml<BOMMatter>(RestConstants.CaseFileMediaType);

			cm.AddXml<FeatureSet>(RestConstants.CaseFileMediaType);
			cm.AddXml<NewRequisition>(RestConstants.CaseFileMediaType);
			cm.AddXml<Requisition>(RestConstants.CaseFileMediaType);

			cm.AddXml<Collection>(RestConstants.CollectionMediaType);
			// Error is registered under both case-file and collection media types, so an error
			// body decodes whichever of the two the server sends.
			cm.AddXml<Error>(RestConstants.CaseFileMediaType);
			cm.AddXml<Error>(RestConstants.CollectionMediaType);

			cm.AddXml<EnumerationType>(RestConstants.CaseFileMediaType);

			cm.AddXml<DeleteCaseDryRunResult>(RestConstants.CaseFileMediaType);
			cm.AddXml<DeleteCaseResult>(RestConstants.CaseFileMediaType);
			cm.AddXml<DeleteMatterResult>(RestConstants.CaseFileMediaType);

			cm.AddXml<Approval>(RestConstants.CaseFileMediaType);
			cm.AddXml<ApprovalProcessStartedResult>(RestConstants.CaseFileMediaType);

			cm.AddXml<TaskGuideState>(RestConstants.CaseFileMediaType);
			cm.AddXml<CompleteTaskResult>(RestConstants.CaseFileMediaType);
			cm.AddXml<SaveTaskResult>(RestConstants.CaseFileMediaType);
			cm.AddXml<ExecuteTaskResult>(RestConstants.CaseFileMediaType);

			cm.AddXml<ExecuteTaskGuideScriptResult>(RestConstants.CaseFileMediaType);

			// These registrations take no media type; they choose how request arguments are
			// written. Most are form-urlencoded, two are multipart, three are XML and one is JSON.
			cm.AddFormUrlEncoded<NewSecurityGroupArgs>();
			cm.AddFormUrlEncoded<AddSecurityGroupMemberArgs>();
			cm.AddFormUrlEncoded<RemoveSecurityGroupMemberArgs>();
			cm.AddFormUrlEncoded<NewCaseArgs>();
			cm.AddFormUrlEncoded<NewMatterArgs>();
			cm.AddFormUrlEncoded<SetMatterCaseArgs>();
			cm.AddFormUrlEncoded<SetMatterResponsibleArgs>();
			// Document creation is sent as multipart form data rather than urlencoded, like the
			// mail import arguments further down.
			cm.AddMultipartFormData<NewDocumentArgs>();
			cm.AddFormUrlEncoded<NewApprovalProcessArgs>();
			cm.AddFormUrlEncoded<NewExtensionDataArgs>();
			cm.AddXml<NewRecordArgs>();
			cm.AddXml<UpdateRecordArgs>();
			cm.AddXml<UpdateListArgs>();
			cm.AddFormUrlEncoded<NewNoteArgs>();
			cm.AddFormUrlEncoded<AddNoteEntryArgs>();
			cm.AddFormUrlEncoded<AddNoteParticipantsArgs>();
			cm.AddFormUrlEncoded<RemoveNoteParticipantsArgs>();
			cm.AddFormUrlEncoded<NewChatArgs>();
			cm.AddFormUrlEncoded<AddChatEntryArgs>();
			cm.AddFormUrlEncoded<AddChatParticipantsArgs>();
			cm.AddFormUrlEncoded<RemoveChatParticipantsArgs>();
			cm.AddFormUrlEncoded<AddRelatedCaseArgs>();
			cm.AddFormUrlEncoded<NewMeetingArgs>();
			cm.AddFormUrlEncoded<NewBOMCaseArgs>();
			cm.AddFormUrlEncoded<NewBOMMatterArgs>();
			cm.AddFormUrlEncoded<NewExternalArgs>();
			cm.AddFormUrlEncoded<MovePartyArgs>();
			cm.AddFormUrlEncoded<NewRequisitionArgs>();
			cm.AddFormUrlEncoded<AcceptRequisitionArgs>();
			cm.AddFormUrlEncoded<RemoveAnswerArgs>();
			cm.AddFormUrlEncoded<ExecuteRequisitionArgs>();
			cm.AddFormUrlEncoded<ExecuteTaskGuideScriptArgs>();
			cm.AddFormUrlEncoded<ExecuteTaskArgs>();
			cm.AddFormUrlEncoded<CompleteTaskArgs>();
			cm.AddFormUrlEncoded<SaveTaskArgs>();
			cm.AddFormUrlEncoded<ReceiverAssessRequisitionArgs>();
			cm.AddFormUrlEncoded<UpdateRequisitionArgs>();
			cm.AddFormUrlEncoded<OAuth2TokenIntrospectionArgs>();
			cm.AddMultipartFormData<EMLMailImportArgs>();
			cm.AddFormUrlEncoded<DeleteCaseArgs>();
			cm.AddFormUrlEncoded<DeleteMatterArgs>();
			// The only argument type sent as JSON.
			cm.AddJson<UpdateExtensionDataFieldsArgs>();
			cm.AddFormUrlEncoded<CreateSubmissionEventLogArgs>();
		}

		/// <summary>
		/// Extention method to get an OAuth2 access token using a F2 session id.
		/// </summary>
		public static OAuth2AccessTokenResponse OAuth2_GetAccessTokenFromF2SessionId(this ISession session, string f2sessionId)
		{
			OAuth2Settings settings = session.GetSettings();

			NameValueCollection fields = new NameValueCollection();
			// The grant type is a custom URI, and the session id goes in the f2session_id field of
			// the token request.
			fields["grant_type"] = "http://privavia.com/casefile/f2session-grant/";
			fields["f2session_id"] = f2sessionId;

			// Client credentials go into the form only when the settings ask for request-body
			// authentication. Otherwise this method adds none.
			if (settings.ClientAuthenticationMethod == OAuth2Settings.DefaultClientAuthenticationMethods.RequestBody)
			{
				fields["client_id"] = settings.ClientID;
				fields["client_secret"] = settings.ClientSecret;
			}

			// Hands the form fields to the session's token call and returns its response.
			return session.GetAndStoreAccessToken(fields, true);
		}

		/// <summary>
		/// Deserializes only when the requested type is exactly Party. It tests the root element
		/// name against each listed subclass name in order, and the first match is read with that
		/// subclass's serializer. For example, a root User element requested as Party yields a
		/// User. If nothing matches, or the requested type is anything else, the base codec reads
		/// it.
		/// </summary>
		class PartyXmlCodec : XmlSerializerCodec
		{
			System.Type baseType = typeof(Party);

			/// <summary>
			/// A new Party subclass is recognized only if it is added here, and its root element
			/// name must equal its class name.
			/// </summary>
			List<System.Type> subClasses = new List<System.Type>
			{
				typeof(User),
				typeof(External),
				typeof(Organization),
				typeof(DistributionList),
				typeof(Team),
			};

			protected override object ReadFrom(XmlReader reader, ReaderContext context)
			{
				// The check is exact equality, so a request typed as User or Team goes straight to
				// the base codec.
				if (context.DataType == baseType)
				{
					XmlSerializer serializer = null;
					foreach (var subClass in subClasses)
					{
						// IsStartElement first moves to content, then compares the element's
						// qualified name, so a prefixed root element does not match the plain
						// class name.
						if (reader.IsStartElement(subClass.Name))
						{
							serializer = GetSerializer(subClass);
							break;
						}
					}

					if (serializer != null)
					{
						return serializer.Deserialize(reader);
					}
				}

				return base.ReadFrom(reader, context);
			}
		}

		/// <summary>
		/// Same selection scheme for merge fields, with two candidate subclasses.
		/// </summary>
		class MergeFieldXmlCodec : XmlSerializerCodec
		{
			System.Type baseType = typeof(MergeFieldBase);

			List<System.Type> subClasses = new List<System.Type>
			{
				typeof(MergeField),
				typeof(MergeFieldOccurrences)
			};

			protected override object ReadFrom(XmlReader reader, ReaderContext context)
			{
				if (context.DataType == baseType)
				{
					XmlSerializer serializer = null;
					foreach (var subClass in subClasses)
					{
						if (reader.IsStartElement(subClass.Name))
						{
							serializer = GetSerializer(subClass);
							break;
						}
					}

					// With no matching element, control falls through and the base codec reads the
					// data as MergeFieldBase itself.
					if (serializer != null)
					{
						return serializer.Deserialize(reader);
					}
				}

				return base.ReadFrom(reader, context);
			}
		}
	}
}
