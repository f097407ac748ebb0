using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.SimpleNotes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes the creation and the changes of a task's note to the archive log of the task's case.
	/// A note that belongs to no task is not logged.
	/// </summary>
	public class SimpleNoteLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => Log((SimpleNote)o, LogDB.WriteCreatedSimpleNote);

		public override void LogUpdate(object o, object orig) => Log((SimpleNote)o, LogDB.WriteUpdatedSimpleNote);

		public override void LogDelete(object o)
		{
		}

		public override void LogDelete(List<object> objs)
		{
		}

		public override void LogRead(object o)
		{
		}

		public override void LogRead(List<object> objs)
		{
		}

		private void Log(SimpleNote note, Func<UserInfo, long, string, long?> write)
		{
			TaskGuideItemInstance task;
			try
			{
				task = new TaskGuideItemInstanceHandler().GetFromNoteId(note.Id);
			}
			catch (MissingResourceException)
			{
				return;
			}
			write(LoggedUser, new TaskGuideInstanceHandler().Get(task.TaskGuideInstance_Id).CaseNodeId, task.ItemKey);
		}
	}
}
