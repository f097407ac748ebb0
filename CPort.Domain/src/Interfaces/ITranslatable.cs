namespace CPort.Domain.Interfaces
{
    /// <summary>
    /// Provides an interface to define elements with a displayable text, and how that text may be translated if necessary
    /// via a <see cref="TranslationKey"/> and <see cref="TranslationContext"/> that replaces the <see cref="Name"/>
    /// that is displayed to users.
    /// </summary>
    public interface ITranslatable
    {
        /// <summary>
        /// Identifies the item independently of its displayed or translated text.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The key value to lookup in a translation system.
        /// </summary>
        string TranslationKey { get; }

        /// <summary>
        /// The context, or area of concern for the given key. Some key values may be the same for two seperate
        /// word meanings, and so the context the key exists in needs to be seperate to accerately translate both.
        /// </summary>
        string TranslationContext { get; }

        /// <summary>
        /// Text shown when no translation replaces it.
        /// </summary>
        string Name { get; set; }
    }
}
