/*
 * Presents a case to scripts. The node id and the case come through IValue holders, and most other
 * case facts are loaded on demand. The constructor wires each Lazy to a private getter that calls
 * NeutralScriptValueConverters with the case's NodeId or one of its code fields. Nothing is
 * fetched until a property is first read, and each Lazy then keeps its result for later reads. The
 * getters dereference F2Case with the null-forgiving operator, so reading any of them needs a
 * non-null case.
 */
using System;
using System.Collections.Generic;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Values;
using PrivaVia.Cabinet.Server.Server.TaskManagement;

namespace PrivaVia.Cabinet.Server.Scripting;

public class ScriptCase
{
	/// <summary>
	/// NodeId and F2Case forward to the holders' Value on every read, so this class keeps no copy
	/// of its own.
	/// </summary>
	private IValue<long?> _nodeId { get; }
	public long? NodeId => _nodeId.Value;

	private IValue<F2Case?> _f2Case { get; }
	public F2Case? F2Case => _f2Case.Value;

	public bool IsWritable { get; }
	public bool IsImported { get; }
	public RecordScopeSpecifier? RecordScopeSpecifier { get; }
	public IValue<InfoFieldsDefinition?> FieldDefinitions { get; }

	/// <summary>
	/// This is a public field holding the Lazy rather than a get-only property like the others. Its
	/// value is null when the calculation reports a missing resource.
	/// </summary>
	public Lazy<VarCalculationEnvironment?> CalculationEnvironment;
	public EnumTypeItem? JournalPlan => _journalPlan.Value;
	private readonly Lazy<EnumTypeItem?> _journalPlan;
	public IReadOnlyCollection<EnumTypeItem> ProcessInstructions => _processInstructions.Value;
	private readonly Lazy<IReadOnlyCollection<EnumTypeItem>> _processInstructions;
	public EnumTypeItem? DeletionAction => _deletionAction.Value;
	private readonly Lazy<EnumTypeItem?> _deletionAction;
	public IReadOnlyCollection<EnumTypeItem> Keywords => _keywords.Value;
	private readonly Lazy<IReadOnlyCollection<EnumTypeItem>> _keywords;
	public EnumTypeItem? ExternalAccess => _externalAccess.Value;
	private readonly Lazy<EnumTypeItem?> _externalAccess;
	public ScriptParty? Responsible => _responsible.Value;
	private readonly Lazy<ScriptParty?> _responsible;
	public IReadOnlyCollection<ScriptParty> SupplementaryCaseWorkers => _supplementaryCaseWorkers.Value;
	private readonly Lazy<IReadOnlyCollection<ScriptParty>> _supplementaryCaseWorkers;
	public IReadOnlyCollection<ScriptParty> InvolvedParties => _involvedParties.Value;
	private readonly Lazy<IReadOnlyCollection<ScriptParty>> _involvedParties;
	/// <summary>
	/// Declared nullable because GetAccessRestrictions is declared to return a nullable collection.
	/// </summary>
	public IReadOnlyCollection<EsdhParty>? AccessRestrictions => _accessRestrictions.Value;
	private readonly Lazy<IReadOnlyCollection<EsdhParty>> _accessRestrictions;
	/// <summary>
	/// Computed on every read, not cached. A null F2Case makes it throw NullReferenceException,
	/// since the operator only silences the compiler.
	/// </summary>
	public bool Closed => F2Case!.Status == CaseBase.CaseStatus.Closed;
	public Lazy<string?> Navigation { get; }

	/// <summary>
	/// Only assignments and Lazy creation happen here. The getters are bound as delegates, so no
	/// lookups run and F2Case is not read during construction.
	/// </summary>
	public ScriptCase(IValue<long?> nodeId, IValue<F2Case> f2case, bool isWritable, bool isImported, RecordScopeSpecifier recordScopeSpecifier,
		IValue<InfoFieldsDefinition?> fieldDefinitions)
	{
		_nodeId = nodeId;
		_f2Case = f2case;
		RecordScopeSpecifier = recordScopeSpecifier;
		IsWritable = isWritable;
		IsImported = isImported;
		FieldDefinitions = fieldDefinitions;

		CalculationEnvironment = new Lazy<VarCalculationEnvironment?>(GetCalculationEnvironment);
		_journalPlan = new Lazy<EnumTypeItem?>(GetJournalPlan);
		_processInstructions = new Lazy<IReadOnlyCollection<EnumTypeItem>>(GetProcessInstructions);
		_deletionAction = new Lazy<EnumTypeItem?>(GetDeletionAction);
		_keywords = new Lazy<IReadOnlyCollection<EnumTypeItem>>(GetKeywords);
		_externalAccess = new Lazy<EnumTypeItem?>(GetExternalAccess);
		_responsible = new Lazy<ScriptParty?>(GetResponsible);
		_supplementaryCaseWorkers = new Lazy<IReadOnlyCollection<ScriptParty>>(GetSupplementaryCaseWorkers);
		_involvedParties = new Lazy<IReadOnlyCollection<ScriptParty>>(GetInvolvedParties);
		_accessRestrictions = new Lazy<IReadOnlyCollection<EsdhParty>>(GetAccessRestrictions);
		Navigation = Lazy.New(GetNavigation);
	}

	/// <summary>
	/// MissingResourceException is turned into null, so a case without the needed resource yields
	/// no environment instead of failing the read. Any other exception propagates, and the Lazy
	/// rethrows it on later reads too. F2Case is passed without the null-forgiving operator.
	/// </summary>
	private VarCalculationEnvironment? GetCalculationEnvironment()
	{
		try
		{
			return NeutralScriptValueConverters.CalculateCaseVariables(F2Case);
		}
		catch (ErrorHandling.MissingResourceException)
		{
			return null;
		}
	}

	/// <summary>
	/// JournalPlan, DeletionAction and ExternalAccess resolve a code stored on the case. The
	/// remaining getters query by the case's NodeId.
	/// </summary>
	private EnumTypeItem? GetJournalPlan() => NeutralScriptValueConverters.GetEnumTypeItemFromId(F2Case!.JournalPlanCode);
	private IReadOnlyCollection<EnumTypeItem> GetProcessInstructions() => NeutralScriptValueConverters.GetProcessInstructionsForCase(F2Case!.NodeId);
	private EnumTypeItem? GetDeletionAction() => NeutralScriptValueConverters.GetEnumTypeItemFromId(F2Case!.DisposalCode);
	private IReadOnlyCollection<EnumTypeItem> GetKeywords() => NeutralScriptValueConverters.GetKeywords(F2Case!.NodeId);
	private EnumTypeItem? GetExternalAccess() => NeutralScriptValueConverters.GetEnumTypeItemFromId(F2Case!.DocumentAccessType);
	private ScriptParty? GetResponsible() => NeutralScriptValueConverters.GetResponsible(F2Case!.NodeId);
	private IReadOnlyCollection<ScriptParty> GetSupplementaryCaseWorkers() => NeutralScriptValueConverters.GetSupplementaryCaseWorkers(F2Case!.NodeId);
	private IReadOnlyCollection<ScriptParty> GetInvolvedParties() => NeutralScriptValueConverters.GetInvolvedParties(F2Case!.NodeId);
	private IReadOnlyCollection<EsdhParty>? GetAccessRestrictions() => NeutralScriptValueConverters.GetAccessRestrictions(F2Case!.NodeId);
	private string? GetNavigation() => NeutralScriptValueConverters.GetNavigation(F2Case!.NodeId);
}
