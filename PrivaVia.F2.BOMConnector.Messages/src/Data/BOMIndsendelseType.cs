/*
 * Record of a string id, a BOMIndsendelseTypeIndsender, a date-time, an int IndsendelseLoebenr and
 * a title text.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMIndsendelseType
    {
        public string IndsendelseID { get; set; }
        public BOMIndsendelseTypeIndsender Indsender { get; set; }
        public DateTime IndsendelseDatoTid {get; set; }
        public int IndsendelseLoebenr { get; set; }
        public string IndsendelseTitelTekst { get; set; } //Indsendelsestitel
    }
}
