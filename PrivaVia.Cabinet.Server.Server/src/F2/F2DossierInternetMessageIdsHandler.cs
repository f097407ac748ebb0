/*
 * Wraps one generic handler for message-id rows, built in the constructor. It creates rows, looks
 * them up by type, message id or node, and deletes them by node, passing conditions as query text
 * with parameters.
 */
using PrivaVia.Database.Generic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.F2
{
	public class F2DossierInternetMessageIdsHandler
	{
		private GenericHandler<F2DossierInternetMessageId> Handler { get; set; }

		public F2DossierInternetMessageIdsHandler()
		{
			Handler = new GenericHandler<F2DossierInternetMessageId>();
		}
		
		public void Create(F2DossierInternetMessageId args)
		{
			Handler.Create(args);
		}
		
		public List<F2DossierInternetMessageId> Read(MessageIdTypes type, string additionnalCondition, List<string> messageId)
		{
			// An empty list returns an empty result without querying, so no empty IN clause is
			// built.
			if (messageId.Count() == 0)
				return new List<F2DossierInternetMessageId>();

			// Each id gets its own parameter: ids [a, b] become @messageId0 and @messageId1,
			// giving IN (@messageId0, @messageId1).
			var parameters = messageId.Select((id, i) => new KeyValuePair<string, object>("@messageId" + i, id)).ToDictionary(p => p.Key, p => p.Value);
			// A non-empty extra condition is appended as written after AND, and rows come back
			// ordered by reference index.
			return Handler.Read("MessageId IN (" + string.Join(", ", parameters.Keys) + ") AND " +
						"Type= " + (int)type + (string.IsNullOrEmpty(additionnalCondition)? "" : " AND " + additionnalCondition),
						parameters,
						0,
						"Referenceindex");
		}

		public F2DossierInternetMessageId Read(MessageIdTypes type, string messageId)
		{
			// Count counts characters here, so an empty string returns null without a query.
			if (messageId.Count() == 0)
				return null;

			return Handler.Read("Type=@param1 and MessageId = @param2", type, messageId).FirstOrDefault();
		}
		
		public List<F2DossierInternetMessageId> Read(MessageIdTypes type, long nodeId)
		{
			return Handler.Read("Type=@param1 and NodeId = @param2", type, nodeId);
		}
		
		public List<F2DossierInternetMessageId> ReadDossieMessageIds(long nodeId)
		{
			return Handler.Read("NodeId = @param1", nodeId);
		}
		
		public void DeleteAllMessages(long nodeId)
		{
			Handler.Delete("NodeId = @param1", nodeId);
		}
	}
}
