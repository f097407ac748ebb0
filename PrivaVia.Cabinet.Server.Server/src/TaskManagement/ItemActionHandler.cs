/*
 * Loads and stores item actions together with their child rows: action values and, for actions
 * with a non-empty Script, script imports. Each read path fetches the actions through one generic
 * handler, then fills the children with one query per child set, so n scripted actions cost 1 + 2n
 * reads. Create inserts the action first and uses the returned Id as every child's foreign key.
 * Save chooses between Create and an update of the action plus an insert-or-update of each value.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class ItemActionHandler
    {
        protected EsdhUserInfo CurrentUser { get; set; }

        protected GenericHandler<ItemAction> Handler { get; set; }
        protected GenericHandler<ItemActionValue> ActionValueHandler { get; set; }
        protected GenericHandler<ScriptImport> ScriptImportHandler { get; set; }

        protected DBHandler DBHandler { get; set; }

        public ItemActionHandler()
        {
            // The current user is captured once, when the handler is built, from the container's
            // current-user context.
            CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            Handler = new GenericHandler<ItemAction>();
            ActionValueHandler = new GenericHandler<ItemActionValue>();
            ScriptImportHandler = new GenericHandler<ScriptImport>();
            DBHandler = new DBHandler();
        }

        /// <summary>
        /// Orders by ascending Id: for Ids 7 and 3 it returns 1, so Sort places 3 before 7.
        /// </summary>
        private int Compare(ItemAction b1, ItemAction b2)
        {
            return b1.Id < b2.Id ? -1 : b1.Id == b2.Id ? 0 : 1;
        }

        /// <summary>
        /// Get Task Item Actions, recursively
        /// </summary>
        public List<ItemAction> GetRecursiveFromTaskActions(List<long> taskActionIds)
        {
            // Restricted to actions whose SourceType is TaskAction; unlike GetRecursive, the
            // result is not re-sorted here.
            var boundActions = Handler.ReadFromIds(taskActionIds, "Source_Id", 0, "Id",
                $"SourceType = '{ActionSourceType.TaskAction}'");

            if (boundActions != null)
            {
                GetAndAddItemActionValues(boundActions);
            }

            return boundActions;
        }

        /// <summary>
        /// Get Script Item Actions, recursively
        /// </summary>
        public List<ItemAction> GetRecursive(long source_Id, ActionSourceType actionSourceType, ExecuteOnActions? executeOn = null, string webPushActionId = null)
        {
            // Parameters are positional and all four values are always passed to Read, so @param3
            // and @param4 keep their slots whether or not their filters are added; with only
            // webPushActionId set, the query uses @param1, @param2 and @param4.
            var expressions = new List<string> { "Source_Id = @param1", "SourceType = @param2" };
            if (executeOn != null)
                expressions.Add("ExecutedOn = @param3");
            if (webPushActionId != null)
                expressions.Add("WebActionKey = @param4");

            var boundActions = Handler.Read(string.Join(" AND ", expressions), source_Id, actionSourceType, executeOn, webPushActionId);

            if (boundActions != null)
            {
                boundActions.Sort(Compare);

                GetAndAddItemActionValues(boundActions);
            }

            return boundActions;
        }

        private void GetAndAddItemActionValues(List<ItemAction> itemActions)
        {
            if (itemActions != null)
            {
                foreach (var itemAction in itemActions)
                {
                    itemAction.ItemActionValues = ActionValueHandler.Read("ItemAction_Id = @param1", itemAction.Id);
                    // Actions without a Script keep whatever ScriptImports value they already had.
                    if (!String.IsNullOrEmpty(itemAction.Script))
                        itemAction.ScriptImports = ScriptImportHandler.Read("ItemAction_Id = @param1", itemAction.Id);
                }
            }
        }

        public ItemAction Get(long id)
        {
            // A missing id returns null and skips both child reads.
            var itemAction = Handler.Get(id);
            if (itemAction != null)
                itemAction.ItemActionValues = ActionValueHandler.Read("ItemAction_Id = @param1", itemAction.Id);
            if (itemAction != null && !String.IsNullOrEmpty(itemAction.Script))
                itemAction.ScriptImports = ScriptImportHandler.Read("ItemAction_Id = @param1", itemAction.Id);
            return itemAction;
        }

        public long Create(ItemAction itemAction)
        {
            // The action row must exist first, because the Id returned here becomes each child's
            // ItemAction_Id.
            var itemActionId = (long)Handler.Create(itemAction);

            // ItemActionValues is enumerated directly, so it must not be null; ScriptImports goes
            // through DefaultEmpty instead.
            foreach (var infoField in itemAction.ItemActionValues)
            {
                infoField.RegisterForeignKeys(itemActionId);
                ActionValueHandler.Create(infoField);
            }

            foreach (var scriptImport in itemAction.ScriptImports.DefaultEmpty())
            {
                scriptImport.RegisterForeignKeys(itemActionId);
                ScriptImportHandler.Create(scriptImport);
            }

            return itemActionId;
        }

        public void Update(ItemAction itemAction)
        {
            Handler.Update(itemAction);
        }

        public long Save(ItemAction itemAction)
        {
            // An Id with no matching row is also inserted, and the returned Id then comes from the
            // insert, not from itemAction.Id.
            if (itemAction.Id == 0)
                return Create(itemAction);

            var current = Handler.Get(itemAction.Id);
            if (current == null)
                return Create(itemAction);

            // Only the action and its values are written on this path: stored values missing from
            // the list stay in place, and ScriptImports are not touched.
            Update(itemAction);

            // Planned item - has to update it
            foreach (var itemActionValue in itemAction.ItemActionValues)
            {
                if (itemActionValue.Id == 0)
                {
                    itemActionValue.RegisterForeignKeys(itemAction.Id);
                    ActionValueHandler.Create(itemActionValue);
                }
                else
                {
                    // A non-zero value Id with no stored row is inserted under this action, like a
                    // new value.
                    var current2 = ActionValueHandler.Get(itemActionValue.Id);
                    if (current2 == null)
                    {
                        itemActionValue.RegisterForeignKeys(itemAction.Id);
                        ActionValueHandler.Create(itemActionValue);
                    }
                    else
                    {
                        ActionValueHandler.Update(itemActionValue);
                    }
                }
            }

            return itemAction.Id;
        }

        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ItemActionHandler));
    }
}
