/*
 * Maps one row of the SignatureImages table to a signature image. The row has an auto-increment
 * key and points to its owning signature through Signature_Id. It carries the image bytes, the MD5
 * text, the file name and the content id.
 */
using System;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.Signatures
{
    [Relation("SignatureImages")]
    public class SignaturImage
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public Int64 Id { get; set; }

        [Mapping(ColumnName = "Signature_Id")]
        public Int64 SignatureId { get; set; }

        public byte[] Content { get; set; }
        public String MD5 { get; set; }
        public String FileName { get; set; }
        public String ContentId { get; set; }
    }
}
