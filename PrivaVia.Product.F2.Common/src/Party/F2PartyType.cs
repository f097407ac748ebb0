using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Party {
    /// <summary>
    /// Used to describe the type an <see cref="IF2PartyBase">F2 Party</see> implementation.
    /// 
    /// This raises the granularity of information above the respective object type,
    /// and allows us to implement rules based off of the type of party without resorting to
    /// object-type sniffing and similar hackery.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(EnumLocalizer))]
    public enum F2PartyType : byte {
        /// <summary>
        /// Byte-backed with explicit values so the stored number stays fixed.
        /// </summary>
        RegistryParty = 0,
        NodeParty = 1
    }
}
