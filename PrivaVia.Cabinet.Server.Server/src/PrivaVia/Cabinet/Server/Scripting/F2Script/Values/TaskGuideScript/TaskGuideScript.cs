/*
 * Lets a task guide script queue steps as data, without performing anything itself. F2ScriptTasks
 * gives a new F2ScriptTask for any member name, and every such task shares one step list. Each
 * task method, and each action's Execute, appends one TaskGuideScriptStep keyed by the task's name
 * and returns UnitType.Value. The steps therefore pile up in script call order. The "Actions"
 * member of a task gives F2ScriptActions, whose members become F2ScriptAction objects bound to
 * that task.
 */
#nullable enable
using PrivaVia.F2.Scripting.Interface;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.TaskGuideScript.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.TaskGuideScript;

public class F2ScriptActions: IValueMemberAccess
{
  /// <summary>
  /// A new type object is made on each read, because the value holds no type state.
  /// </summary>
  public F2ScriptActionsType Type => new F2ScriptActionsType();
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;

  private F2ScriptTask Task { get; }
  public F2ScriptActions(F2ScriptTask task)
  {
    Task = task;
  }

  /// <summary>
  /// Any member name is accepted as an action name. Nothing is looked up or checked here.
  /// </summary>
  public object AccessMember(string member)
  {
    return new F2ScriptAction(member, Task);
  }
}


public class F2ScriptAction: IValueMemberAccess
{
  public F2ScriptActionType Type => new F2ScriptActionType();
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;

  private string ActionName { get; }
  private F2ScriptTask Task { get; }
  public F2ScriptAction(string actionName, F2ScriptTask task)
  {
    ActionName = actionName;
    Task = task;
  }

  public object AccessMember(string member)
  {
    // Execute is the only member. Any other name throws ArgumentException with "member" as its
    // message.
    if(member == "Execute")
      return new ExecuteMethod(this);
    throw new ArgumentException(nameof(member));
  }

  private class ExecuteMethod: IValueInvokable
  {
    public StandardInvokableType Type => F2ScriptActionType.Execute;
    ITypeInvokable IValueInvokable.Type => Type;
    ExpressionType IValue.Type => Type;

    private F2ScriptAction Action { get; }
    public ExecuteMethod(F2ScriptAction action)
    {
      Action = action;
    }
    public object Invoke(IReadOnlyList<object>? args)
    {
      // The result is discarded. Whatever it checks on args still runs before the step is added.
      ArgsValueConversion.ConvertValues(args);
      // One step per call: executing actions X and Y on task T adds two steps, both keyed T,
      // holding X and Y.
      var step = new TaskGuideScriptStep { ItemKey = Action.Task.ItemKey };
      step.ExecuteActions.Add(Action.ActionName);
      Action.Task.Steps.Add(step);
      return UnitType.Value;
    }
  }
}

public class F2ScriptTasks: IValueMemberAccess
{
  public F2ScriptTasksType Type => new();
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;

  /// <summary>
  /// Shared by reference with every F2ScriptTask made here, so all tasks append to this one list.
  /// </summary>
  private IList<TaskGuideScriptStep> Steps { get; }
  public F2ScriptTasks(IList<TaskGuideScriptStep> steps)
  {
    Steps = steps;
  }

  public object AccessMember(string member)
  {
    // For example, Tasks.A.CompleteTask() followed by Tasks.B.ExecuteTask() leaves two steps,
    // keyed A and then B.
    return new F2ScriptTask(member, Steps);
  }
}

public class F2ScriptTask: IValueMemberAccess
{
  /// <summary>
  /// Every task reports F2ScriptSuperTaskType, whatever its item key.
  /// </summary>
  public F2ScriptTaskType Type => new F2ScriptSuperTaskType();
  ITypeMemberAccess IValueMemberAccess.Type => Type;
  ExpressionType IValue.Type => Type;

  public string ItemKey { get; }
  public IList<TaskGuideScriptStep> Steps { get; }
  /// <summary>
  /// A static table shared by all tasks. Each entry builds a fresh object bound to the task passed
  /// in.
  /// </summary>
  private static readonly IReadOnlyDictionary<string, Func<F2ScriptTask, object>> Members =
    new Dictionary<string, Func<F2ScriptTask, object>>
    {
      ["CompleteTask"] = (t) => new CompleteTaskMethod(t),
      ["UncompleteTask"] = (t) => new UncompleteTaskMethod(t),
      ["ExecuteTask"] = (t) => new ExecuteTaskMethod(t),
      ["DeleteReplyLink"] = (t) => new DeleteReplyLinkMethod(t),
      ["Actions"] = (t) => new F2ScriptActions(t),
    };

  public F2ScriptTask(string itemKey, IList<TaskGuideScriptStep> steps)
  {
    ItemKey = itemKey;
    Steps = steps;
  }

  /// <summary>
  /// An unlisted name throws KeyNotFoundException from the dictionary indexer.
  /// </summary>
  public object AccessMember(string member) => Members[member](this);

  /// <summary>
  /// Holds the task. Each subclass sets exactly one flag on the step it appends.
  /// </summary>
  private abstract class TaskMethodBase: IValueInvokable
  {
    public abstract StandardInvokableType Type { get; }
    ITypeInvokable IValueInvokable.Type => Type;
    ExpressionType IValue.Type => Type;


    protected F2ScriptTask Task { get; }
    protected TaskMethodBase(F2ScriptTask task)
    {
      Task = task;
    }
    public abstract object Invoke(IReadOnlyList<object>? args);
  }

  private class CompleteTaskMethod: TaskMethodBase
  {
    public override StandardInvokableType Type => F2ScriptTaskType.CompleteTask;

    public CompleteTaskMethod(F2ScriptTask task): base(task) { }
    public override object Invoke(IReadOnlyList<object>? args)
    {
      ArgsValueConversion.ConvertValues(args);
      // Repeated calls are not merged: calling CompleteTask twice appends two steps, each with
      // CompleteTask true.
      Task.Steps.Add(new TaskGuideScriptStep { ItemKey = Task.ItemKey, CompleteTask = true });
      return UnitType.Value;
    }
  }

  private class UncompleteTaskMethod: TaskMethodBase
  {
    public override StandardInvokableType Type => F2ScriptTaskType.UncompleteTask;

    public UncompleteTaskMethod(F2ScriptTask task) : base(task) { }
    public override object Invoke(IReadOnlyList<object>? args)
    {
      ArgsValueConversion.ConvertValues(args);
      Task.Steps.Add(new TaskGuideScriptStep { ItemKey = Task.ItemKey, UncompleteTask = true });
      return UnitType.Value;
    }
  }

  private class ExecuteTaskMethod: TaskMethodBase
  {
    public override StandardInvokableType Type => F2ScriptExecutableTaskType.ExecuteTask;

    public ExecuteTaskMethod(F2ScriptTask task) : base(task) { }
    public override object Invoke(IReadOnlyList<object>? args)
    {
      ArgsValueConversion.ConvertValues(args);
      Task.Steps.Add(new TaskGuideScriptStep { ItemKey = Task.ItemKey, ExecuteTask = true });
      return UnitType.Value;
    }
  }

  private class DeleteReplyLinkMethod: TaskMethodBase
  {
    public override StandardInvokableType Type => F2ScriptSelfServiceTaskType.DeleteReplyLink;

    public DeleteReplyLinkMethod(F2ScriptTask task) : base(task) { }
    public override object Invoke(IReadOnlyList<object>? args)
    {
      ArgsValueConversion.ConvertValues(args);
      Task.Steps.Add(new TaskGuideScriptStep { ItemKey = Task.ItemKey, DeleteReplyLink = true });
      return UnitType.Value;
    }
  }
}
