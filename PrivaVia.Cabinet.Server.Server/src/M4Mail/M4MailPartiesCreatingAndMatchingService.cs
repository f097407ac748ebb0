/*
 * Turns an incoming mail's sender and its To recipients into parties and hands them to domain
 * matching for a dossier. M4Sender parses the sender address. When that address carries a positive
 * party id, a search by that id and the email is tried first; if there is no id or no hit, the
 * party is looked up by email among active parties. Each To entry is tried through
 * ReceiverIsExtraEmail and then by email lookup. Every party found is marked as sender or
 * receiver, and all of them are passed on in one list.
 */
using System;
using PrivaVia.Database;
using CuttingEdge.Conditions;
using PrivaVia.ErrorHandling;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.M4Mail
{
	public class M4MailPartiesCreatingAndMatchingService : IPartyCreatingAndMatchingService
	{
		public void AddEmailPartiesAndPerformDomainMatching(F2Dossier dossier, SimpleEmail simpleEmail,
			string senderMail, string senderName, EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf)
		{
			Condition.Requires(dossier, "dossier").IsNotNull();
			Condition.Requires(simpleEmail, "simpleEmail").IsNotNull();
			// Rejecting a blank sender here gives a ValidationException rather than the condition
			// failure that M4Sender.FromEmailAndName raises for the same input.
			if (string.IsNullOrWhiteSpace(senderMail))
				throw new ValidationException("Sender's email address must have a value and be non empty and not just whitespace.");

			var partiesToMatch = new List<EsdhParty>();
			EsdhParty sender = null;

			M4Sender m4Sender = M4Sender.FromEmailAndName(senderMail, senderName);

			if (m4Sender.DocSearchId != null)
			{
				// The search returns at most one result. ActiveFilter All lets inactive parties
				// match here, unlike the email fallback below, which sets onlyActive.
				sender = EsdhPartyHandler.Search(new EsdhPartySearchArguments
				{
					DocSearchId = m4Sender.DocSearchId,
					Email = m4Sender.Email,
					ActiveFilter = EsdhPartySearchArguments.ActiveFilterType.All,
					EmailSearchExplicit = true,
					ResultTypes = EsdhPartySearchArguments.ResultObjectType.Users | EsdhPartySearchArguments.ResultObjectType.TopOrganization | EsdhPartySearchArguments.ResultObjectType.NonSystemOrganizations | EsdhPartySearchArguments.ResultObjectType.ExternalParties | EsdhPartySearchArguments.ResultObjectType.Authorities
				}, 1, uinf).FirstOrDefault();
			}

			// Falls back to an email lookup of active parties; an unknown address gives a new external
			// party.
			if (sender == null)
			{
				sender = EsdhPartyHandler.GetPartyFromEmail(m4Sender.Email, m4Sender.Name,
					onlyActive: true, objectIfNotInDb: true, matchCurrentUser: false, uinf: uinf);
			}

			if (sender != null)
			{
				sender.Type = PartyType.Sender;
				sender.IsSender = true;
				partiesToMatch.Add(sender);
			}

			// Only To entries become receivers; the Cc and Bcc lists of the email are not read.
			foreach (string reciever in simpleEmail.To)
			{
				string receiverEmail = SimpleEmail.GetEmailFromRecieverString(reciever);
				string receiverName = SimpleEmail.GetNameFromRecieverString(reciever);
				EsdhParty ReceiverParty = EsdhPartyHandler.ReceiverIsExtraEmail(receiverEmail, uinf);
				if (ReceiverParty == null)
				{
					ReceiverParty = EsdhPartyHandler.GetPartyFromEmail(receiverEmail, receiverName, onlyActive: true, objectIfNotInDb: true, matchCurrentUser: false, uinf: uinf);
				}
				if (ReceiverParty != null)
				{
					ReceiverParty.Type = PartyType.Receiver;
					ReceiverParty.IsReceiver = true;
					partiesToMatch.Add(ReceiverParty);
				}
			}
			EsdhPartyHandler.AddEmailPartiesAndPerformDomainMaching(dossier, updateDossierNodeAccesAction, uinf, partiesToMatch);
		}
	}
}
