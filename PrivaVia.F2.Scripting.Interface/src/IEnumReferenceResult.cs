namespace PrivaVia.F2.Scripting.Interface
{
    // IEnum REFERENCE!! - minimal read-only reference!

    // Any identifier for IEnum referenced should be their code and not the ID!
    // This way the ID can be modified without affecting other objects (especially scripts)
    // But the code should only be changed in extreme cases!

    public interface IEnumReferenceResult
    {
        /// <summary>
        /// Must not be null
        /// </summary>
        string Code { get; }
    }
}
