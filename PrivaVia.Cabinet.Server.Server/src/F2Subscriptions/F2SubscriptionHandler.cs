using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.F2Subscriptions;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;

namespace PrivaVia.Cabinet.Server.Server.F2Subscriptions
{
	/// <summary>
	/// Row of the F2Subscriptions table; Id is assigned by the database on insert.
	/// </summary>
	[Relation("F2Subscriptions")]
	public class F2Subscription
	{
		[Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }
		public long SubscriberDocId { get; set; }
		public SubscribedToApprovalProcessActions SubscriptionObjectType { get; set; }
		/// <summary>
		/// Nullable, so a subscription may not point at a specific object.
		/// </summary>
		public long? SubscriptionObjectId { get; set; }
		public F2SubscriptionActions Action { get; set; }
	}

	/// <summary>
	/// Create, read, update and delete on F2Subscriptions through the generic handler.
	/// </summary>
	public class F2SubscriptionHandler
	{
		private readonly GenericHandler<F2Subscription> Handler;

		public F2SubscriptionHandler()
		{
			Handler = new GenericHandler<F2Subscription>();
		}

		//Inserts subscription in the relation table "F2Subscriptions"
		public long CreateF2Subscription(F2Subscription obj)
		{
			// Returns the Id the database assigned to the new row.
			return (long)Handler.Create(obj);
		}

		//Deletes subscription in the relation table "F2Subscriptions"
		public void DeleteF2Subscription(F2Subscription obj)
		{
			Handler.Delete(obj);
		}

		//Updates subscription in the relation table "F2Subscriptions"
		public void UpdateF2Subscription(F2Subscription obj)
		{
			Handler.Update(obj);
		}

		//Read all F2Subscription that fits the query
		public List<F2Subscription> GetF2Subscriptions(long subscriptionObjectId)
		{
			return Handler.Read("SubscriptionObjectId = @param1", subscriptionObjectId);
		}

		//Read all F2Subscription that fits the query
		public List<F2Subscription> GetF2Subscriptions(long subscriptionObjectId, F2SubscriptionTypes f2SubscriptionType)
		{
			// The type is compared by its integer value, so the enum values must match what is
			// stored in SubscriptionObjectType.
			return Handler.Read("SubscriptionObjectId = @param1 and SubscriptionObjectType=@param2", subscriptionObjectId, (int)f2SubscriptionType);
		}

		//Read a F2Subscription by ID
		public F2Subscription GetF2Subscription(long id)
		{
			// Reads by primary key through a template object that has only Id set.
			return Handler.Read(new F2Subscription { Id = id }, true, true);
		}
	}
}
