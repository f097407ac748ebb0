/*
 * Party reference that also gives its party type as an enum code.
 */
namespace PrivaVia.F2.Scripting.Interface
{
    public interface IPartyReferenceResult: IBasePartyReferenceResult
    {
        IEnumReferenceResult PartyType { get; }
    }
}
