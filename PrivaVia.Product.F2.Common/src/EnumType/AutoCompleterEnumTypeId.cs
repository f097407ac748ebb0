/*
 * Enum type ids for autocompletion: keyword, journal plan, action code, disposal code.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
	public enum AutoCompleterEnumTypeId
	{
		KeyWord,
		JournalPlan,
		ActionCode,
		DisposalCode
	}
}
