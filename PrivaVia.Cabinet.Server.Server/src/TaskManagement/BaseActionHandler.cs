/*
 * Loads and saves actions through a class hierarchy handler that knows the two concrete action
 * types, keyed on Id and on a foreign key column chosen by the subclass.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility;
using PrivaVia.Product.F2.Common.TaskManagement;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// This class handles action (Get, Create, Save, ...)
    /// </summary>
    public abstract class BaseActionHandler : ClassHierarchyHandler<BaseAction>
    {
        public BaseActionHandler(string foreignKey)
            : base(new List<Type> { typeof(ActionTaskAction), typeof(WebPushAction) }, "Id", foreignKey)
        {
        }

        public BaseAction GetActionBase(long id)
        {
            return GetBase(id);
        }

        public BaseAction GetAction(long id, Type type = null)
        {
            return Get(id, null, type);
        }

        /// <summary>
        /// Save a list of actions
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="stateValidators"></param>
        public void Save(List<BaseAction> actions, StateValidatorsArgs stateValidators)
        {
            var args = new BaseAction.SaveArgs(stateValidators);
            // One SaveArgs is shared by all actions. Each action's foreign keys are set from its
            // parent before it is saved, so every action must already have its parent registered.
            foreach (var a in actions)
            {
                a.RegisterForeignKeys();
                Save(a, args);
            }
        }
    }
}
