/*
 * Exposes a list of UI-rule values as a script value that scripts can index, iterate and call
 * Append, Delete and Update on. Items are converted to script values lazily, on first access, and
 * each script call records an action object instead of changing the items. Actions combines those
 * recorded actions with an Update action for every converted record whose IsDirty is set, so
 * direct edits to record fields are reported alongside explicit calls. The nested method classes
 * hold the owning list and push their results through AddAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.Scripting.Interface.Lists;
using PrivaVia.F2.Scripting.Interface.Lists.Actions;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
using PrivaVia.Linq;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Record;

public class F2ScriptList : IValueMemberAccess, IValueIndexable, IValueIterable, IListResult
{
    /// <summary>
    /// Actions recorded by script calls, in call order; updates coming from edited records are not
    /// stored here but derived in Actions.
    /// </summary>
    private List<IListActionResult> _actions = new List<IListActionResult>();
    
    public F2ScriptListType Type { get; }
    ITypeMemberAccess IValueMemberAccess.Type => Type;
    ITypeIndexable IValueIndexable.Type => Type;
    ITypeIterable IValueIterable.Type => Type;
    ExpressionType IValue.Type => Type;
    
    /// <summary>
    /// A list that is never read is never converted; DirtyRecords relies on this by reporting
    /// nothing while the value is not yet created.
    /// </summary>
    public Lazy<IReadOnlyList<object>> Items { get; }
    IEnumerable<object> IValueIterable.Values => Items.Value;
    /// <summary>
    /// Each read rebuilds the sequence: recorded actions first, then one Update action per dirty
    /// record, carrying its GetUpdatedValues converted back to UI-rule values. The sequence is
    /// lazy, so a record that becomes dirty later appears on the next enumeration.
    /// </summary>
    public IEnumerable<IListActionResult> Actions => _actions.Concat(DirtyRecords.Select(r => 
            (IListActionResult)new UpdateMethod.Action(r, r.GetUpdatedValues().ToDictionary(kvp => (object)kvp.Key, kvp => F2ScriptValueConversion.F2ScriptValueToUIRulesValue(kvp.Value)))));
    IEnumerable<IListActionResult> IListResult.Actions => Actions;

    /// <summary>
    /// If Items was never read, no record can have been edited through this list, so returning
    /// empty avoids forcing the conversion.
    /// </summary>
    private IEnumerable<F2ScriptRecord> DirtyRecords => Items.IsValueCreated ? Items.Value.OfType<F2ScriptRecord>().Where(r => r.IsDirty) : [];

    /// <summary>
    /// True as soon as any action was recorded or any converted record is dirty.
    /// </summary>
    public bool IsDirty => _actions.Count > 0 || DirtyRecords.Any();
    
    /// <summary>
    /// Reading this forces the lazy conversion; items that are not records are skipped.
    /// </summary>
    public IEnumerable<Guid> OrigRecordIds => Items.Value.OfType<F2ScriptRecord>().Select(r => r.Id);
    
    public string Name => throw new NotImplementedException("Currently only needed in Ruby");

    public F2ScriptList(IReadOnlyList<object> items, ListType listType, F2ScriptEnvironment f2ScriptEnvironment, bool isWritable)
    {
        Type = new F2ScriptListType(listType, f2ScriptEnvironment.TypeEnvironment, isWritable);
        // Each item is converted with the list's item type and writability, so items match the
        // declared F2ScriptListType.
        Items = new Lazy<IReadOnlyList<object>>(() =>
            items.Select(i => F2ScriptValueConversion.UIRulesValueToF2Script(i, listType.ItemType,
                f2ScriptEnvironment, isWritable)).ToList());
    }
    
    /// <summary>
    /// Keys dropped when appending an existing script record, so only field values reach the new
    /// row.
    /// </summary>
    public static HashSet<string> PredefinedRecordProperties = new HashSet<string> { "Parent", "#RecordId" };

    /// <summary>
    /// A new method object is created on each access, but all of them share this list, so their
    /// actions end up in one place. Any other name throws.
    /// </summary>
    public object AccessMember(string member)
        => member switch
        {
            "Append" => new AppendMethodGroup(this),
            "Delete" => new DeleteMethod(this),
            "Update" => new UpdateMethod(this),
            _ => throw new InvalidOperationException("Unknown member")
        };

    public void AddAction(IListActionResult action)
    {
        _actions.Add(action);
    }
    
    public class AppendMethodGroup : StandardInvokableGroup
    {
        /// <summary>
        /// The Append group is built from two overloads: one taking a dictionary of field values,
        /// one taking a script record.
        /// </summary>
        public AppendMethodGroup(F2ScriptList list) : base(list.Type.Append, new IValueInvokable[] { new AppendMethod_Record(list), new AppendMethod_F2ScriptRecord(list) }) { }
        
        public class AppendMethod_Record : IValueInvokable
        {
            public StandardInvokableType Type => List.Type.Append_Record;
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;
            public F2ScriptList List { get; }

            public AppendMethod_Record(F2ScriptList list)
            {
                this.List = list;
            }

            public object Invoke(IReadOnlyList<object> args)
            {
                // Keys become object keys and each value is converted back to a UI-rule value
                // before the row is recorded.
                List.AddAction(new Action(args.ConvertValues<IReadOnlyDictionary<string, object>>().ToDictionary(
                    kvp => (object)kvp.Key,
                    kvp => F2ScriptValueConversion.F2ScriptValueToUIRulesValue(kvp.Value))));
                // The call has no script-visible result, so the unit value is returned.
                return UnitType.Value;
            }
            
            public class Action : IAppendActionResult
            {
                public IReadOnlyDictionary<object, object> Record { get; }

                public Action(IReadOnlyDictionary<object, object> record)
                {
                    Record = record;
                }
            }
        }
        
        public class AppendMethod_F2ScriptRecord : IValueInvokable
        {
            public StandardInvokableType Type => List.Type.Append_F2ScriptRecord;
            ExpressionType IValue.Type => Type;
            ITypeInvokable IValueInvokable.Type => Type;
            public F2ScriptList List { get; }

            public AppendMethod_F2ScriptRecord(F2ScriptList list)
            {
                this.List = list;
            }

            public object Invoke(IReadOnlyList<object> args)
            {
                var record = args.ConvertValues<F2ScriptRecord>();
                var rowDict = record.Record;
                // For example, a record with keys Parent, #RecordId and Name yields a row holding
                // only Name.
                List.AddAction(new Action(rowDict.Where(kvp => !PredefinedRecordProperties.Contains(kvp.Key)).ToDictionary(
                    kvp => (object)kvp.Key,
                    kvp => F2ScriptValueConversion.F2ScriptValueToUIRulesValue(kvp.Value))));
                return UnitType.Value;
            }
            
            public class Action : IAppendActionResult
            {
                public IReadOnlyDictionary<object, object> Record { get; }

                public Action(IReadOnlyDictionary<object, object> record)
                {
                    Record = record;
                }
            }
        }
    }
    
    public class DeleteMethod : IValueInvokable
    {
        public StandardInvokableType Type => List.Type.Delete;
        ExpressionType IValue.Type => Type;
        ITypeInvokable IValueInvokable.Type => Type;
        public F2ScriptList List { get; }

        public DeleteMethod(F2ScriptList list)
        {
            List = list;
        }

        public object Invoke(IReadOnlyList<object> args)
        {
            // The record is stored as given; UpdatePresenceCheck later finds this delete through
            // its Id.
            List.AddAction(new Action(args.ConvertValues<F2ScriptRecord>()));
            return UnitType.Value;
        }
        
        public class Action : IDeleteActionResult
        {
            public F2ScriptRecord Record { get; }
            public Guid Id => Record.Id;

            public Action(F2ScriptRecord record)
            {
                Record = record;
            }
        }
    }
    
    public class UpdateMethod : IValueInvokable
    {
        public StandardInvokableType Type => List.Type.Update;
        ExpressionType IValue.Type => Type;
        ITypeInvokable IValueInvokable.Type => Type;
        public F2ScriptList List { get; }

        public UpdateMethod(F2ScriptList list)
        {
            List = list;
        }

        public object Invoke(IReadOnlyList<object> args)
        {
            // FitInvoke matches the arguments to the existing record and the dictionary of new
            // values; the presence check runs before the action is built, so a failing check
            // throws and nothing is recorded.
            List.AddAction(args.FitInvoke((F2ScriptRecord o, IReadOnlyDictionary<string, object> n) =>
            {
                UpdatePresenceCheck(o.Id);
                return new Action(o, n.ToDictionary(
                    kvp => (object)kvp.Key,
                    kvp => F2ScriptValueConversion.F2ScriptValueToUIRulesValue(kvp.Value)));
            }));
            return UnitType.Value;
        }

        private void UpdatePresenceCheck(Guid id)
        {
            // Scans all actions, including derived dirty-record updates, for a delete with the
            // same Id; this runs before the membership test so a deleted record gets its own
            // message.
            if (List.Actions.Any(a => a is IDeleteActionResult c && c.Id == id))
                throw new ArgumentException($"The Id argument '{id}' in Update operation does not match any record in the list. The record was previously deleted.");
            // The Id must then belong to a record among the converted items; this forces the lazy
            // conversion. Rows added by Append are not in Items, so they cannot be updated by Id.
            var recordInList = List.Items.Value.DefaultEmpty().OfType<F2ScriptRecord>().Any(r => r.Id == id);
            if (!recordInList)
                throw new ArgumentException($"The Id argument '{id}' in Update operation does not match any record in the list.");
        }

        public class Action : IUpdateActionResult
        {
            /// <summary>
            /// Held only to supply Id.
            /// </summary>
            private F2ScriptRecord OldRecord { get; }
            public Guid Id => OldRecord.Id;
            public IReadOnlyDictionary<object, object> Record { get; }
            /// <summary>
            /// Always false, since an Update targets an existing record.
            /// </summary>
            public bool NewRecord => false;

            public Action(F2ScriptRecord oldRecord, IReadOnlyDictionary<object, object> newRecord)
            {
                OldRecord = oldRecord;
                Record = newRecord;
            }
        }
    }
    
    object IValueIndexable.Invoke(IReadOnlyList<object> args)
    {
        // Takes the single index argument and converts it with Convert.ToInt32, so a double 2.0
        // reads the third item; an out-of-range index throws from the list indexer.
        var index = args.ConvertValues<object>();
        var intIndex = Convert.ToInt32(index);
        return Items.Value[intIndex];
    }

}
