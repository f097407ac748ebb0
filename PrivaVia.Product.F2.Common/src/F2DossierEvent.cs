/*
 * Stores one event for a dossier node: which document, what kind of event and when, under an
 * integer Id.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
	public class F2DossierEvent: GenericBase
	{
		/// <summary>
		/// Built once for the class and listing the properties of F2Dossier, so CopyAllFrom does
		/// not reflect over that type on each call.
		/// </summary>
		private static System.Reflection.PropertyInfo[] propertyInfo = typeof(F2Dossier).GetProperties();
		/// <summary>
		/// Each member has an explicit number, so reordering the members keeps their integer
		/// values.
		/// </summary>
		public enum F2DossierEventTypes
		{
			AddedToInbox = 0,
			RemovedFromPersonalArchive = 1,
			HasOpen = 2,
			ReceiverRegistration = 3,
			Created = 4,
		}

		[NonUIProperty]
		[Mapping(Database.Generic.Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement= true)]
		public int Id { get; set; }

		public long NodeId { get; set; }

		public F2DossierEventTypes EventType { get; set; }

		public int DocId { get; set; }

		public DateTime EventTime { get; set; }

		/// <summary>
		/// Hands the cached F2Dossier property list to ReflectionHelper.MapProperties to copy
		/// values from the given dossier.
		/// </summary>
		public void CopyAllFrom(F2Dossier copyFrom)
		{
			ReflectionHelper.MapProperties(copyFrom, this, typeof(F2Dossier), propertyInfo);
		}
	}
}
