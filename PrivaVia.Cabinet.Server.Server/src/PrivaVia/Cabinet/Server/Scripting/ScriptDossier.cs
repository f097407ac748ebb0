/*
 * Presents a dossier to scripts. Status, Archived, AccessLevel and DocumentType are converted in
 * the constructor from the dossier passed in. Every other fact is a public Lazy whose getter calls
 * NeutralScriptValueConverters with the dossier's node id or one of its code fields. Those calls
 * therefore run only when a script first reads a Lazy's Value, and the result is kept afterwards.
 * Unlike ScriptCase, the dossier object is held directly rather than through an IValue holder.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Scripting;

public class ScriptDossier
{
	public F2Dossier F2Dossier { get; }
	/// <summary>
	/// Reads NodeId from the dossier each time. The null-forgiving operator only silences the
	/// compiler and adds no null check.
	/// </summary>
	private long DossierNodeId => F2Dossier!.NodeId;
	public Lazy<ScriptParty?> Responsible { get; }
	public Lazy<ScriptParty?> Sender { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> Receivers { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> CcReceivers { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> BccReceivers { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> SupplementaryCaseWorkers { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> SupplementaryUnits { get; }
	public Lazy<IReadOnlyCollection<ScriptParty>?> InvolvedParties { get; }
	public Lazy<string?> Navigation { get; }
	public Lazy<IReadOnlyCollection<EsdhParty>?> AccessRestrictions { get; }
	public Lazy<IReadOnlyCollection<Document>?> DossierDocuments { get; }
	public Lazy<IReadOnlyCollection<EnumTypeItem>?> Keywords { get; }
	public string? Status { get; }
	public bool Archived { get; }
	public string? AccessLevel { get; }
	public string? DocumentType { get; }
	public Lazy<EnumTypeItem?> ExternalAccess { get; }
	public Lazy<EnumTypeItem?> ProcessStep { get; }
	public Lazy<string?> Text { get; }
	public ScriptDossier(F2Dossier f2dossier)
	{
		// The eager conversions below read the parameter directly. Any exception they throw
		// therefore surfaces here, while lookup failures in the Lazy getters surface only on first
		// read.
		F2Dossier = f2dossier;

		Responsible = Lazy.New(GetResponsible);
		Sender = Lazy.New(GetSender);
		Receivers = Lazy.New(GetReceivers);
		CcReceivers = Lazy.New(GetCcReceivers);
		BccReceivers = Lazy.New(GetBccReceivers);
		SupplementaryCaseWorkers = Lazy.New(GetSupplementaryCaseWorkers);
		SupplementaryUnits = Lazy.New(GetSupplementaryUnits);
		InvolvedParties = Lazy.New(GetInvolvedParties);
		Navigation = Lazy.New(GetNavigation);
		AccessRestrictions = Lazy.New(GetAccessRestrictions);
		DossierDocuments = Lazy.New(GetDossierDocuments);
		Keywords = Lazy.New(GetKeywords);
		Status = NeutralScriptValueConverters.ConvertStatusToString(f2dossier.Status);
		// A null Archived becomes false, so scripts cannot tell an unknown state from not
		// archived.
		Archived = f2dossier.Archived.GetValueOrDefault();
		AccessLevel = NeutralScriptValueConverters.ConvertAccessToString(f2dossier.AccessType);
		DocumentType = NeutralScriptValueConverters.ConvertDocumentTypeToString(f2dossier.DocumentType);
		ExternalAccess = Lazy.New(GetExternalAccess);
		ProcessStep = Lazy.New(GetProcessStep);
		Text = Lazy.New(GetText);
	}
	private ScriptParty? GetResponsible() => NeutralScriptValueConverters.GetResponsible(DossierNodeId);
	private ScriptParty? GetSender() => NeutralScriptValueConverters.GetSender(DossierNodeId);
	private IReadOnlyCollection<ScriptParty>? GetReceivers() => NeutralScriptValueConverters.GetReceivers(DossierNodeId);
	private IReadOnlyCollection<ScriptParty>? GetCcReceivers() => NeutralScriptValueConverters.GetCcReceivers(DossierNodeId);
	private IReadOnlyCollection<ScriptParty>? GetBccReceivers() => NeutralScriptValueConverters.GetBccReceivers(DossierNodeId);
	private IReadOnlyCollection<ScriptParty>? GetSupplementaryCaseWorkers() => NeutralScriptValueConverters.GetSupplementaryCaseWorkers(DossierNodeId);
	/// <summary>
	/// Supplementary units use a dossier-specific converter. The other party lookups share their
	/// converter calls with ScriptCase.
	/// </summary>
	private IReadOnlyCollection<ScriptParty>? GetSupplementaryUnits() => NeutralScriptValueConverters.GetSupplementaryUnitsForDossier(DossierNodeId);
	private IReadOnlyCollection<ScriptParty>? GetInvolvedParties() => NeutralScriptValueConverters.GetInvolvedParties(DossierNodeId);
	private string? GetNavigation() => NeutralScriptValueConverters.GetNavigation(DossierNodeId);
	private IReadOnlyCollection<EsdhParty>? GetAccessRestrictions() => NeutralScriptValueConverters.GetAccessRestrictions(DossierNodeId);
	private IReadOnlyCollection<Document>? GetDossierDocuments() => NeutralScriptValueConverters.GetDocumentsForDossier(DossierNodeId);
	private IReadOnlyCollection<EnumTypeItem>? GetKeywords() => NeutralScriptValueConverters.GetKeywords(DossierNodeId);
	/// <summary>
	/// ExternalAccess and ProcessStep look up an enum item by a code stored on the dossier rather
	/// than by node id.
	/// </summary>
	private EnumTypeItem? GetExternalAccess() => NeutralScriptValueConverters.GetEnumTypeItemFromId(F2Dossier.DocumentAccessType);
	private EnumTypeItem? GetProcessStep() => NeutralScriptValueConverters.GetEnumTypeItemFromId(F2Dossier.ProcessStepId);
	/// <summary>
	/// The text is fetched by node id and not taken from the held dossier object.
	/// </summary>
	private string? GetText() => NeutralScriptValueConverters.GetDossierDocumentText(DossierNodeId);
}
