/*
 * Collects, per case node id, the set of task item keys marked dirty, merging sets from script
 * results or from explicit key lists. SerializableDirtyTasks flattens the map to id and list pairs
 * and rebuilds it, and Create uses it to restore an instance.
 */
using PrivaVia.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class DirtyTasksResult
{
    private Dictionary<long, HashSet<string>> DirtyTasksItemKeys { get; set; } = new();
    
    public DirtyTasksResult(List<ExecuteTaskGuideScriptRecursiveResult> executeResult)
    {
        AddResult(executeResult);
    }
    
    public DirtyTasksResult(long caseNodeId, List<string> dirtyTaskItemKeys)
    {
        AddItemKeysForCase(caseNodeId, dirtyTaskItemKeys.ToHashSet());
    }
    
    public void AddResult(List<ExecuteTaskGuideScriptRecursiveResult> executeResult)
    {
        foreach (var result in executeResult)
            AddItemKeysForCase(result.CaseNodeId, result.Result.GetDirtyTasks());
    }

    /// <summary>
    /// The first set for a case is stored as given, not copied, and later sets are unioned into it,
    /// so the first caller's set changes too. Example: adding {a} and then {a,b} for case 7 leaves
    /// {a,b}.
    /// </summary>
    public void AddItemKeysForCase(long caseNodeId, HashSet<string> itemKeys)
    {
        if (!DirtyTasksItemKeys.ContainsKey(caseNodeId))
            DirtyTasksItemKeys[caseNodeId] = itemKeys;
        else
            DirtyTasksItemKeys[caseNodeId].UnionWith(itemKeys);
    }

    /// <summary>
    /// Returns true for any case ever added, even if its set is empty.
    /// </summary>
    public bool Any(long caseNodeId)
    {
        return DirtyTasksItemKeys.ContainsKey(caseNodeId);
    }

    public HashSet<string> GetItemKeys(long caseNodeId)
    {
        return DirtyTasksItemKeys.ContainsKey(caseNodeId) 
            ? DirtyTasksItemKeys[caseNodeId] 
            : new HashSet<string>();
    }
    
    public DirtyTasksResult() { }
    
    public static DirtyTasksResult Create(Pair<long, List<string>>[] serializable)
    {
        var instance = new DirtyTasksResult();

        instance.SerializableDirtyTasks = serializable;

        return instance;
    }

    #region Serializable properties

    public Pair<long, List<string>>[] SerializableDirtyTasks
    {
        get
        {
            return DirtyTasksItemKeys?.Select(kvp => new Pair<long, List<string>>(kvp.Key, kvp.Value.ToList()))
                                      .ToArray();
        }
        set
        {
            // A null value yields an empty map; a repeated case id makes ToDictionary throw.
            DirtyTasksItemKeys = value?.ToDictionary(pair => pair.First, pair => pair.Second.ToHashSet()) ?? new();
        }
    }

    #endregion
}
