/*
 * Compares two configuration collections and lists each item found only in A, only in B, or in
 * both with equal keys but other differences. Both item lists are sorted and walked together as a
 * merge. After that, projects that appear in only one collection are collected, and the diffs
 * belonging to them are removed. A project missing on one side is therefore reported once through
 * Projects rather than as many item diffs.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Configuration.Domain;

namespace PrivaVia.Configuration.Tools
{
  public class ConfigurationDiff
  {
    public ConfigurationDiff(ConfigurationCollection collectionA, ConfigurationCollection collectionB)
    {
      List<ConfigurationBase> collectionAItems = collectionA.All;
      List<ConfigurationBase> collectionBItems = collectionB.All;

      DiffItems = BuildDiffItems(collectionAItems, collectionBItems);
      // This has to run after BuildDiffItems because it prunes the DiffItems list in place.
      Projects = RemoveProjectDifferences(collectionAItems, collectionBItems, DiffItems);
    }

    public List<ConfigurationDiffItem> DiffItems { get; private set; }

    public ProjectDifferences Projects { get; private set; }

    private ProjectDifferences RemoveProjectDifferences(List<ConfigurationBase> collectionAItems, List<ConfigurationBase> collectionBItems, List<ConfigurationDiffItem> diffs)
    {
      IEnumerable<string> projectsA = collectionAItems.Select(setting => setting.ProjectName).Where(name => !string.IsNullOrEmpty(name)).Distinct();
      IEnumerable<string> projectsB = collectionBItems.Select(setting => setting.ProjectName).Where(name => !string.IsNullOrEmpty(name)).Distinct();

      var projectDiff = new ProjectDifferences()
                          {
                            ProjectsInA = projectsA.Except(projectsB).ToList(),
                            ProjectsInB = projectsB.Except(projectsA).ToList()
                          };

      // Example: if A has projects P1 and P2 and B has only P1, then ProjectsInA is [P2]. Every
      // diff whose A item belongs to P2 is removed, including pairs that also have a B item.
      // Common items have no project name, so they never match.
      diffs.RemoveAll(diff => (diff.A != null && projectDiff.ProjectsInA.Contains(diff.A.ProjectName)) ||
                              (diff.B != null && projectDiff.ProjectsInB.Contains(diff.B.ProjectName)));
      
      return projectDiff;
    }

    public class ProjectDifferences
    {
      public List<string> ProjectsInA { get; set; }

      public List<string> ProjectsInB { get; set; }

      public bool Any
      {
        get { return (ProjectsInA != null && ProjectsInA.Count > 0) || (ProjectsInB != null && ProjectsInB.Count > 0); }
      }
    }

    private List<ConfigurationDiffItem> BuildDiffItems(List<ConfigurationBase> collectionAItems, List<ConfigurationBase> collectionBItems)
    {
      // The merge relies on the sort order putting items with equal keys at the same relative
      // position in both lists.
      collectionAItems.Sort();
      collectionBItems.Sort();
      var diffItems = new List<ConfigurationDiffItem>();

      var i = 0;
      var j = 0;

      while(true)
      {
        // Once A is used up, every remaining B item is reported as present only in B. The j check
        // below does the same for A.
        if(i >= collectionAItems.Count)
        {
          diffItems.AddRange(collectionBItems.GetRange(j, collectionBItems.Count - j).Select(setting => new ConfigurationDiffItem(null, setting)));
          break;
        }

        if(j >= collectionBItems.Count)
        {
          diffItems.AddRange(collectionAItems.GetRange(i, collectionAItems.Count - i).Select(setting => new ConfigurationDiffItem(setting, null)));
          break;
        }

        // Trace: A=[a, b1] and B=[b2, c], where b1 and b2 share a key. a is before b2, so a is
        // A-only. b1 and b2 differ but KeysEqual, so they pair. A is then used up, so c is B-only.
        var order = collectionAItems[i].CompareTo(collectionBItems[j]);
        if(order == 0)
        {
          //it's the same, no diff
          i++;
          j++;
        }
        else if(collectionAItems[i].KeysEqual(collectionBItems[j]))
        {
          //if they have the same key, but are different, just add the diff
          diffItems.Add(new ConfigurationDiffItem(collectionAItems[i], collectionBItems[j]));
          i++;
          j++;
        }
        else if(order < 0)
        {
          diffItems.Add(new ConfigurationDiffItem(collectionAItems[i], null));
          i++;
        }
        else
        {
          diffItems.Add(new ConfigurationDiffItem(null, collectionBItems[j]));
          j++;
        }
      }

      return diffItems;
    }
  }
}
