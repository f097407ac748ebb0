/*
 * Orders variables by their dependencies and, optionally, records which variables rely on each
 * non-variable identifier. Each variable is keyed by name plus an optional scope, which is a list
 * field whose record type declares it. Its expression goes through the supplied dependency
 * calculator, and the identifiers it references become the edges of a graph. That graph is ordered
 * by TopologicalOrdering, and the resulting rank of each variable vertex drives the comparer used
 * by every SortedSet this class builds. All state is built in the constructor, and the public
 * getters only read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.GraphAlgorithms.TopologicalOrdering;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Product.F2.Common.Variants
{
	
	public class VarOrdering
	{
		/// <summary>
		/// Ranks a scoped id by its index in the filtered topological order.
		/// </summary>
		private readonly IComparer<ScopedIdReference> VarComparer;
		private readonly IComparer<ScopedVarDTO> ScopedVarDtoComparer;
		private readonly Dictionary<string, IEnumerable<VarDTO>> VarLookup;
		private readonly Dictionary<ScopedIdReference, VarDTO> ScopedVarLookup;
		/// <summary>
		/// Built only when skipConstructingFieldDepDefs is false. It maps a non-variable vertex to
		/// every variable that reaches it directly or through other variables.
		/// </summary>
		private readonly IDictionary<ScopedIdReference, SortedSet<ScopedVarDTO>> FieldDepDefs;
		private readonly SortedSet<ScopedVarDTO> ScopedVarOrdering;
		
		public SortedSet<ScopedVarDTO> GetDependentVars(ScopedIdReference scopedField)
			{
				SortedSet<ScopedVarDTO> result;

				// An unknown field gets a new empty set with the same comparer, and that set is
				// not stored.
				if (!FieldDepDefs.TryGetValue(scopedField, out result))
					result = new SortedSet<ScopedVarDTO>(ScopedVarDtoComparer);

				return result;
			}
		public SortedSet<ScopedVarDTO> GetAllVars()
		{
			// Returns the internal set itself, not a copy, so changes made by a caller show up in
			// this instance.
			return ScopedVarOrdering;
		}

		public enum VerticeKind { Var, Other }

		public struct VerticeType
		{
			public ScopedIdReference ScopedId { get; set; }
			public VerticeKind Kind { get; set; }

			public VerticeType(string name, string parentName, VerticeKind kind) : this(new ScopedIdReference(name, parentName), kind)
			{
			}

			public VerticeType(ScopedIdReference scopedId, VerticeKind kind)
			{
				ScopedId = scopedId;
				Kind = kind;
			}
		}

		/// <summary>
		/// Returns null both for a null record type and for one with no entry.
		/// CreateScopedVarLookup tells these cases apart by checking RecordType.
		/// </summary>
		private IEnumerable<string> GetParentNames(string recordType, Dictionary<string, IEnumerable<string>> recordTypeName2ListFieldNames)
		{
			IEnumerable<string> parentNames = null;
			if (recordType != null && recordTypeName2ListFieldNames.ContainsKey(recordType))
				parentNames = recordTypeName2ListFieldNames[recordType];
		
			return parentNames;
		}

		public VarOrdering(IEnumerable<VarDTO> vars, Func<string, List<Identifier>> dependencyCalculator, IIdentifierDeclarations identifierDeclarations,
			Dictionary<string, IEnumerable<string>> recordTypeName2ListFieldNames, bool skipConstructingFieldDepDefs = false)
		{
			VarLookup = CreateVarLookup(vars);

			ScopedVarLookup = CreateScopedVarLookup(VarLookup, recordTypeName2ListFieldNames);

			var identifiersLookup = CreateIdentifiersLookup(identifierDeclarations);
			var enumerationTypesLookup = CreateEnumerationTypesLookup(identifierDeclarations);
		
			var varsAsVertices = new HashSet<VerticeType>();
			var edges = new Dictionary<VerticeType, IEnumerable<VerticeType>>();

			// A variable whose record type is used by two list fields appears here twice, once
			// under each scope.
			foreach (var scopeVarPair in ScopedVarLookup.Keys)
			{
				var varDto = ScopedVarLookup[scopeVarPair];
				var scopeOfVar = scopeVarPair.Scope;

				varsAsVertices.Add(new VerticeType(scopeVarPair, VerticeKind.Var));
				var varDependencies = dependencyCalculator(varDto.Value)
					.Where(depId =>
					{
						// A member reference with no parent is dropped,
						// so it adds no edge to the graph.
						if (depId is MemberIdentifier mid && mid.Parent == null)
							return false;

						// A bare identifier that matches an enumeration type name adds no edge.
						if (!(depId is MemberIdentifier) && enumerationTypesLookup.Contains(depId.Id))
							return false;
						
						return true;
					});

				var allDependencyParentNames = varDependencies.Select(depId => depId is MemberIdentifier mid ? mid.Parent.Id : depId.Id);
				// Rewrites "Parent" for a scoped variable. If the scope name is also referenced
				// directly, a bare Parent is dropped; otherwise it becomes the scope identifier.
				// Example: in scope Rows, Parent.Amount becomes a member Amount whose parent is
				// Rows, giving vertex (Amount, Rows).
				if (allDependencyParentNames.Contains("Parent") && scopeOfVar != null)
				{
					var parentIdentifier = new Identifier(scopeOfVar, null);
					if (allDependencyParentNames.Contains(scopeOfVar))
					{
						varDependencies = varDependencies.Where(depId => depId.Id != "Parent");
					}
					else
					{
						varDependencies = varDependencies.Select(depId => (depId.Id == "Parent" ? parentIdentifier : depId));
					}
					varDependencies = varDependencies.Select(depId => depId is MemberIdentifier mid && mid.Parent.Id == "Parent" ? new MemberIdentifier(mid.Id, mid.Next, parentIdentifier) : depId);
				}

				// A member reference becomes (Id, parent id), marked Var only if that scoped
				// variable exists. A bare identifier is resolved in three steps. First, if its
				// Next names something declared in the scope named by this id, that declaration is
				// used. Otherwise a global or same-scope declaration is used. Otherwise it becomes
				// an unscoped Other vertex.
				var edge = varDependencies.Select(depId =>
				{
					if (depId is MemberIdentifier mid)
					{
						var scopedVarRef = new ScopedIdReference(depId.Id, mid.Parent.Id);
						return new VerticeType(scopedVarRef, 
							ScopedVarLookup.ContainsKey(scopedVarRef) ? VerticeKind.Var : VerticeKind.Other);
					}
					
					var depIdId = depId.Id;
					VerticeType? possibleIdentifier = null;
					if (depId.Next != null && identifiersLookup.ContainsKey(depId.Next.Id))
					{
						possibleIdentifier = identifiersLookup[depId.Next.Id].Where(v => v.ScopedId.Scope == depIdId).Cast<VerticeType?>().FirstOrDefault();
					}
							
					if (!possibleIdentifier.HasValue && identifiersLookup.ContainsKey(depIdId))
					{
						possibleIdentifier = identifiersLookup[depIdId].Where(v => v.ScopedId.Scope == null || v.ScopedId.Scope == scopeOfVar).Cast<VerticeType?>().FirstOrDefault();
					}

					return possibleIdentifier.HasValue 
						? possibleIdentifier.Value
						: new VerticeType(depIdId, null, VerticeKind.Other);
				});
				
				// The key rebuilds the same scoped id as scopeVarPair, so the edges and
				// varsAsVertices match up.
				edges.Add(new VerticeType(varDto.Name, scopeOfVar, VerticeKind.Var), edge.ToHashSet());
			}

			// Vertices without an edges entry, such as Other vertices, fall back to no neighbours.
			// Only Var vertices are kept for ranking.
			var scopeVarOrdering = TopologicalOrdering
					.Order(varsAsVertices, v => edges.TryGetValue(v, out var adjacentVertices) ? adjacentVertices : Enumerable.Empty<VerticeType>(), true)
				.Where(v => v.Kind == VerticeKind.Var);

			// Position in the sequence becomes the rank. For example, a third vertex gets rank 2.
			var scopedVarsOrderDict = scopeVarOrdering.Select((v, i) => Tuple.Create(v.ScopedId, i)).ToDictionary();

			VarComparer = scopedVarsOrderDict.ByDictLookup();
			// A ScopedVarDTO is compared by the rank of (Var.Name, Scope).
			ScopedVarDtoComparer = Comparers.FromValueSelectorAndComparer<ScopedVarDTO, ScopedIdReference>(v => new ScopedIdReference(v.Var.Name, v.Scope), VarComparer);
				
			ScopedVarOrdering = new SortedSet<ScopedVarDTO>(ScopedVarDtoComparer);

			foreach (var scopedVar in scopeVarOrdering)
			{
				VarDTO varDto;
				var scopeVar = scopedVar.ScopedId;
				// Var vertices that come from declarations with no matching VarDTO are ranked but
				// left out of the set.
				if (ScopedVarLookup.TryGetValue(scopeVar, out varDto))
					ScopedVarOrdering.Add(new ScopedVarDTO(scopeVar.Scope, varDto));
			}

			if (!skipConstructingFieldDepDefs)
			{
				FieldDepDefs = new Dictionary<ScopedIdReference, SortedSet<ScopedVarDTO>>();

				// Starts a depth-first walk from each variable with an empty path.
				varsAsVertices.DoForEach(v => CalcFieldDepDef(v, edges, Enumerable.Empty<ScopedIdReference>()));
			}
				
		}

		/// <summary>
		/// Carries the chain of variables visited so far. When the walk reaches a non-variable
		/// vertex, the whole chain is recorded under it. Example: A depends on B and B depends on
		/// field F. The walk from A adds {A, B} under F, and the walk from B adds {B}. The sorted
		/// set merges these into {A, B}.
		/// </summary>
		private void CalcFieldDepDef(VerticeType vertice, IReadOnlyDictionary<VerticeType, IEnumerable<VerticeType>> edges, IEnumerable<ScopedIdReference> accumulatedVariantReferences)
		{
			if (vertice.Kind == VerticeKind.Var)
			{
				var nextAcc = accumulatedVariantReferences.Append(vertice.ScopedId);
				edges[vertice].DoForEach(v => CalcFieldDepDef(v, edges, nextAcc));
			}
			else
			{
				// Every reference on the path came from a Var vertex in edges, which is keyed from
				// ScopedVarLookup, so the lookup here finds it.
				AddOrCreate(FieldDepDefs, vertice.ScopedId, accumulatedVariantReferences.Select(vRef => new ScopedVarDTO(vRef.Scope, ScopedVarLookup[vRef]))); 
			}
		}

		/// <summary>
		/// Merges values into the existing set for the key, or creates one ordered by the variable
		/// comparer.
		/// </summary>
		private void AddOrCreate(IDictionary<ScopedIdReference, SortedSet<ScopedVarDTO>> dict, ScopedIdReference key, IEnumerable<ScopedVarDTO> values)
		{
			if (dict.TryGetValue(key, out var fieldDefList))
			{
				foreach (var value in values)
					fieldDefList.Add(value);
			}
			else
			{
				var newFieldDefList = new SortedSet<ScopedVarDTO>(ScopedVarDtoComparer);
				foreach (var value in values)
					newFieldDefList.Add(value);
				dict.Add(key, newFieldDefList);
			}
		}

		private Dictionary<string, IEnumerable<VarDTO>> CreateVarLookup(IEnumerable<VarDTO> vars)
		{
			// One name can carry several VarDTOs, for example the same name declared in different
			// record types.
			var lookupVarsByName = vars.GroupBy(v => v.Name);
			var varsDictionary = lookupVarsByName.ToDictionary(g => g.Key, g => g.AsEnumerable());
			return varsDictionary;
		}

		private Dictionary<ScopedIdReference, VarDTO> CreateScopedVarLookup(Dictionary<string, IEnumerable<VarDTO>> varLookUp, Dictionary<string, IEnumerable<string>> recordTypeName2ListFieldNames)
		{
			var scopedVarLookup = new Dictionary<ScopedIdReference, VarDTO>();

			foreach (var varLookupItem in varLookUp)
			{
				var varName = varLookupItem.Key;
				var vars = varLookupItem.Value;
				if (vars == null)
					continue;

				foreach (var varDto in vars)
				{
					var parentListFieldNames = GetParentNames(varDto.RecordType, recordTypeName2ListFieldNames);

                    // A variable whose record type has no list field gets no scoped entry, and
                    // therefore no vertex.
                    if (!string.IsNullOrEmpty(varDto.RecordType) && parentListFieldNames == null)
                        continue;
                    
                    // A later VarDTO with the same name and scope overwrites an earlier one.
                    if (parentListFieldNames == null)
						scopedVarLookup[new ScopedIdReference(varName, null)] = varDto;
					else
					{
						foreach (var parent in parentListFieldNames)
							scopedVarLookup[new ScopedIdReference(varName, parent)] = varDto;
					}
				}
			}
			return scopedVarLookup;
		}

		private IReadOnlyCollection<string> CreateEnumerationTypesLookup(IIdentifierDeclarations identifierDeclarations)
		{
			return identifierDeclarations.Types.Where(t => t is EnumerationType).Select(t => ((EnumerationType)t).Name).ToReadOnlyCollection();
		}

		//maps identifier name i.e Property or Variable defined in F2 to the declaring scope from which is is known in the context of variable expression
		private Dictionary<string, List<VerticeType>> CreateIdentifiersLookup(IIdentifierDeclarations identifierDeclarations)
		{
			var identifieToScopeMap = new Dictionary<string, List<VerticeType>>();
			// For each list property whose item is a record, its item variables and properties are
			// registered under the list field name, along with an implicit Counter.
			var recordListProperties = identifierDeclarations.Properties.Where(p => p.Type is ListType);
			foreach (var recordListProperty in recordListProperties)
			{
				var itemType = ((ListType) recordListProperty.Type).ItemType as RecordType;
				foreach (var variable in itemType.Variables)
					Add(new VerticeType (variable.Name, recordListProperty.Name, VerticeKind.Var), identifieToScopeMap);
				foreach (var property in itemType.Properties)
					Add(new VerticeType (property.Name, recordListProperty.Name, VerticeKind.Other), identifieToScopeMap);
				Add(new VerticeType("Counter", recordListProperty.Name, VerticeKind.Other), identifieToScopeMap);
			}

			// Every property, list ones included, is also registered with no scope, and so is
			// every variable.
			foreach (var property in identifierDeclarations.Properties)
				Add(new VerticeType(property.Name, null, VerticeKind.Other), identifieToScopeMap);

			foreach (var variable in identifierDeclarations.Variables)
				Add(new VerticeType(variable.Name, null, VerticeKind.Var), identifieToScopeMap);

			return identifieToScopeMap;
		}

		/// <summary>
		/// Entries are appended in registration order, so FirstOrDefault in the constructor picks
		/// scoped declarations before global ones with the same name.
		/// </summary>
		private void Add(VerticeType vertice, Dictionary<string, List<VerticeType>> lookup)
		{
			var name = vertice.ScopedId.Name;
			if (lookup.ContainsKey(name))
			{
				var list = lookup[name];
				list.Add(vertice);
			}
			else
			{
				var list = new List<VerticeType>{vertice};
				lookup[name] = list;
			}
		}
	}
}
