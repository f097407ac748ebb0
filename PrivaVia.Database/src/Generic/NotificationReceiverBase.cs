/*
 * Declares callbacks to be invoked around create, read, update and delete, plus a hook that can
 * rewrite read SQL. NotificationReceiver implements each of them as an empty virtual method, so a
 * subclass overrides only the callbacks it needs.
 */
using System.Collections.Generic;

namespace PrivaVia.Database.Generic
{
	public interface INotificationReceiver
	{
		void BeforeCreate(object obj);

		void AfterIdentityAssigned(object obj);

		void BeforeUpdate(object obj, object original);

		void BeforeDelete(object obj);

		void AfterCreate(object obj);

		void AfterRead(object obj);

		void AfterUpdate(object obj, object original);

		void AfterDelete(object obj);

		void AfterReadList(object objectList);

		/// <summary>
		/// Every argument is passed by ref, so an implementation can replace the join, the where
		/// clause, the parameter dictionary or the pre-select, not just read them.
		/// </summary>
		void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect);
	}

	public abstract class NotificationReceiver : INotificationReceiver
	{
		public virtual void BeforeCreate(object obj)
		{
		}
		public virtual void AfterIdentityAssigned(object obj)
		{
		}
		public virtual void BeforeUpdate(object obj, object original)
		{
		}
		public virtual void BeforeDelete(object obj)
		{
		}
		public virtual void AfterCreate(object obj)
		{
		}
		public virtual void AfterRead(object obj)
		{
		}
		public virtual void AfterUpdate(object obj, object original)
		{
		}
		public virtual void AfterDelete(object obj)
		{
		}
		public virtual void AfterReadList(object objectList)
		{
		}
		/// <summary>Append custom where clauses</summary>
		public virtual void GetCustomReadSql(ref string joinSql, ref string whereClause, ref Dictionary<string, object> cmdParams, ref string preSelect)
		{
		}
	}
}
