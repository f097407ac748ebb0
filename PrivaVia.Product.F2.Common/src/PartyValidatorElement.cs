using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Web;

using PrivaVia;
using PrivaVia.Product.F2.Common;

// Combines an EsdhParty with lists of matching and duplicate parties
public class PartyValidatorElement
{
	EsdhParty party;
	F2DossierSearchArguments.PersonOrUnit location; // I.e. internal or external

	List<EsdhParty> strongMatchingParties;
	List<EsdhParty> weakMatchingParties;
	List<EsdhParty> duplicates;
	EsdhParty replaceWithParty; // Replace this party with another existing party

	// Property Type returns null if party is null
	public PartyType? Type { get { return party != null ? (PartyType?)party.Type : null; } }
	/// <summary>
	/// Name and EMail dereference the party without a null check, unlike Type, so they throw if the
	/// party is null.
	/// </summary>
	public string Name { get { return party.Name; } set { this.party.Name = value; } }
	public string EMail { get { return this.party.EMail; } set { this.party.EMail = value; } }
	public bool PartyIsDirty { get; set; } // Indicates if the party reference have been changed somehow.
	public bool StrongMatchDataRead { get; set; } // Indicates if data is already gathered, in the case that the panel is opened again
	public bool WeakMatchDataRead { get; set; } // See comment above

	public F2DossierSearchArguments.PersonOrUnit PartyLocation
	{
		get { return this.location; }
		set { this.location = value; }
	}

	public List<EsdhParty> WeakMatchingParties
	{
		get { return this.weakMatchingParties; }
		set { this.weakMatchingParties = value; }
	}
	public List<EsdhParty> StrongMatchingParties
	{
		get { return this.strongMatchingParties; }
		set { this.strongMatchingParties = value; }
	}
	public bool CreateParty { get; set; }
	public bool ChooseExistingParty { get; set; }

	// Property returns null if ChooseExistingParty is false
	public EsdhParty ReplaceWithParty
	{
		// A stored replacement is hidden while ChooseExistingParty is false, so clearing the flag
		// discards it without resetting the field.
		get { return this.ChooseExistingParty ? this.replaceWithParty : null; }
		set { this.replaceWithParty = value; }
	}

	public PartyValidatorElement(EsdhParty party)
	{
		this.WeakMatchDataRead = false;
		this.StrongMatchDataRead = false;

		this.ChooseExistingParty = false;
		this.PartyIsDirty = false;

		// Only Sender and SpecificSender parties start out flagged for creation; all others start
		// with CreateParty false.
		this.CreateParty = party.Type == PartyType.Sender || party.Type == PartyType.SpecificSender;

		// The constructor reads party.Type above, so a null party throws here rather than being
		// stored.
		this.party = party;
		this.duplicates = new List<EsdhParty>();
	}

	public EsdhParty GetParty()
	{
		return this.party;
	}

	public List<EsdhParty> GetDuplicatesList()
	{
		return this.duplicates;
	}

	public void SetParty(EsdhParty party)
	{
		this.party = party;
		// Every SetParty call marks the element dirty, even when the same party is passed again.
		this.PartyIsDirty = true;
	}

	// emptystringisinvalid - is empty string invalid. Used when email is required.
	public static bool HasInvalidMail(PartyValidatorElement partyelement, bool emptyStringIsInvalid)
	{
		bool ok = true;
		string tmpText = "";

		// A party that already has a DocId is only checked when an e-mail is required; otherwise
		// it always passes.
		if (!partyelement.GetParty().DocId.HasValue || emptyStringIsInvalid)
		{
			if (partyelement.CreateParty)
			{
				// new party. Check if email contains invalid chars.
				if (emptyStringIsInvalid && string.IsNullOrEmpty(partyelement.EMail)) return false;

				// A non-empty address is checked for format first; the empty case is only reached
				// in the else branch.
				if (!string.IsNullOrEmpty(partyelement.EMail) && partyelement.EMail.Length > 0
					&& !PrivaVia.StringUtility.Utility.IsValidEMail(partyelement.EMail, ref tmpText, false))
				{
					// Not valid
					ok = false;
				}
				// Extra check if null; o/w exception
				else if (emptyStringIsInvalid && partyelement != null && partyelement.GetParty() != null && string.IsNullOrEmpty(partyelement.GetParty().EMail))
					ok = false;
			}
			else
			{
				// New party picked.
				EsdhParty party = partyelement.ChooseExistingParty ? partyelement.ReplaceWithParty : partyelement.GetParty();

				if (emptyStringIsInvalid && party != null && string.IsNullOrEmpty(party.EMail))
					return false;

				if (party != null && !string.IsNullOrEmpty(party.EMail))
				{
					if (!PrivaVia.StringUtility.Utility.IsValidEMail(party.EMail, ref tmpText, false))
					{
						// Not valid mail
						ok = false;
					}
				}
			}
		}

		// Returns true when the mail is acceptable, so the result is the opposite of what the
		// method name suggests.
		return ok;
	}
}
