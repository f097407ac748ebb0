/*
 * Holds one stored row that ties a node to an internet message id of a given type, with an
 * optional reference index. The handler below creates, queries and deletes these rows.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.F2
{
	[Relation("F2DossierInternetMessageIds")]
	public class F2DossierInternetMessageId
	{	   
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }
       
		public long NodeId { get; set; }
       
		public MessageIdTypes Type { get; set; }
       
		public string MessageId { get; set; }
	   
		public int? ReferenceIndex { get; set; }

		public F2DossierInternetMessageId() { }
		
		/// <summary>
		/// Leaves Id unset, because the key is marked auto-increment.
		/// </summary>
		public F2DossierInternetMessageId(long nodeId, MessageIdTypes type, int? referenceIndex,string messageId)
		{
			NodeId = nodeId;
			Type = type;
			ReferenceIndex = referenceIndex;
			MessageId = messageId;
		}
	}
}
