/*
 * Result of the create-case responsible decision: a visibility flag plus the preset party.
 */
namespace PrivaVia.Product.F2.Common.Cases
{
    public class CreateCaseResonsibleDTO
    {
        public bool ResponsibleIsVisible { get; set; }

        public EsdhParty Responsible { get; set; }
    }
}
