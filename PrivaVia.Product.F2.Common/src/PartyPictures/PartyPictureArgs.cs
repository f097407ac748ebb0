using System.Collections.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.PartyPictures
{
	/// <summary>
	/// An uploaded picture for a party; a null FileGuid means nothing was uploaded.
	/// </summary>
	public class SavePartyPictureArgs
	{
		public int DocId { get; set; }

		public byte[] FileGuid { get; set; }

		public string DocumentName { get; set; }

		public string DocumentExtension { get; set; }

		public string Md5Sum { get; set; }
	}

	/// <summary>
	/// A null Size selects the original picture.
	/// </summary>
	public class GetPartyPictureArgs
	{
		public int DocId { get; set; }

		public int? Size { get; set; }
	}

	public class PartyPictureSizesArgs
	{
		public List<int> DocIds { get; set; }

		public int? Size { get; set; }
	}

	/// <summary>
	/// The picture content per party doc id; null for a party without a picture.
	/// </summary>
	public class PartyPicturesDTO
	{
		public Dictionary<int, byte[]> PartyPictures { get; set; } = new Dictionary<int, byte[]>();
	}

	public class DeletePartyPicturesArgs
	{
		public int DocId { get; set; }
	}

	public class DeletePartyPicturesResult
	{
		public CanResult Result { get; set; }

		public DeletePartyPicturesResult() { }

		public DeletePartyPicturesResult(CanResult result)
		{
			Result = result;
		}
	}

	public class CanEditPartyPictureArgs
	{
		public int PartyDocId { get; set; }
	}
}
