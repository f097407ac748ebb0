/*
 * Carries a phrase definition's fields and gives collection views its identity: instances match on
 * Id plus LastUpdated, while hash and identifier use Id only.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Templates
{
	public class PhraseDefinitionBaseData : ICollectionViewItemIdentifier
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public DateTime LastUpdated { get; set; }
		public string LastUpdatedBy { get; set; }

		public int Version { get; set; }
		public long PhraseDocumentId { get; set; }
		public long PhraseDocumentNodeId { get; set; }
		public short PhraseDocumentVersion { get; set; }

		public List<int> GroupEnumIds { get; set; }

		public override bool Equals(object obj)
		{
			PhraseDefinitionBaseData item = obj as PhraseDefinitionBaseData;
			if (item == null)
				return false;

			// A copy of the same record with a newer LastUpdated counts as different, yet equal
			// objects still share the Id-based hash.
			return Id == item.Id && LastUpdated == item.LastUpdated;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public virtual int GetIdentifier()
		{
			return GetHashCode();
		}

		public virtual bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			// Arguments that are not PhraseDefinitionBaseData give false.
			return this.Equals(obj);
		}
	}
}
