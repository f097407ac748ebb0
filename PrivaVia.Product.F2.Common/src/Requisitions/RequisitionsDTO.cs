/*
 * Serializable wrapper that carries an array of requisition records.
 */
using System;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    [Serializable]
    public class RequisitionsDTO
    {
        public RequisitionDTO[] Requisitions { get; set; }

    }
}
