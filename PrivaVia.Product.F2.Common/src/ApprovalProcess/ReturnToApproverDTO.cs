/*
 * Serializable, protobuf-mapped data object; the ProtoMember numbers 1 to 4 fix each property's
 * wire field and must stay unchanged.
 */
using ProtoBuf;
using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	[Serializable]
	[ProtoContract]
	public class ReturnToApproverDTO
	{
		
		[ProtoMember( 1 )]
		public string DisplayTitle { get; set; }
		
		[ProtoMember( 2 )]
		public string Name { get; set; }
		
		[ProtoMember( 3 )]
		public int Step { get; set; }
		
		[ProtoMember(4)]
		public long ApproverId { get; set; }
	}
}
