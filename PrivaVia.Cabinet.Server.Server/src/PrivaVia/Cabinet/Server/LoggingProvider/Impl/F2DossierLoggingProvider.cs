using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes the creation and the changes of a dossier to the archive log; its deletion is logged by the dossier service.
	/// </summary>
	public class F2DossierLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => LogDB.WriteCreateDossier(LoggedUser, ((F2Dossier)o).NodeId);

		public override void LogUpdate(object o, object orig) => LogDB.WriteDossierPropertiesChanged(LoggedUser, ((F2Dossier)o).NodeId);

		public override void LogDelete(object o)
		{
		}

		public override void LogDelete(List<object> objs)
		{
			foreach (var o in objs)
				LogDelete(o);
		}

		public override void LogRead(object o)
		{
		}

		public override void LogRead(List<object> objs)
		{
		}
	}
}
