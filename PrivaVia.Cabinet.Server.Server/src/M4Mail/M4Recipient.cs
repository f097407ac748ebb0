/*
 * Encodes a party as a MailAddress whose address part is a hash-delimited string of party id,
 * external key, CPR and email, with the party name as the display name.
 */
using System.Net.Mail;
using PrivaVia.Product.F2.Common;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.M4Mail
{
	internal static class M4Recipient
	{
		internal static MailAddress ToMailAddress(EsdhParty party)
		{
			Condition.Requires(party, nameof(party)).IsNotNull();

			// Missing values become the literal text null, e.g.
			// #F2PartyId=null#ExternalId=null#Cpr=null#mail=x.
			string f2PartyId = party.DocSearchId != null ? party.DocSearchId.Value.ToString() : "null";
			string externalId = string.IsNullOrWhiteSpace(party.SynchronizationKey)  ? "null" : party.SynchronizationKey;
			string cpr = string.IsNullOrWhiteSpace(party.CVRCPR) ? "null" : party.CVRCPR;

			string emailString = $"#F2PartyId={f2PartyId}#ExternalId={externalId}#Cpr={cpr}#mail={party.EMail}";
			return new MailAddress(emailString, party.Name);
		}
	}
}
