using System.Xml.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/update/assess
	/// </summary>
	public class AssessUpdateDistributedRequisitionArgs : AssessUpdateRequisitionArgs
	{
	}
}
