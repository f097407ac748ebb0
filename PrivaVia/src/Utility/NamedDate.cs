using System;
using System.Linq;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A date given by name rather than by value, in a search argument. Its subclasses are handed
    /// to the XmlSerializer of saved searches.
    /// </summary>
    [Serializable]
    public abstract class NamedDate
    {
        /// <summary>
        /// The date the name stands for today; null when it stands for none.
        /// </summary>
        public abstract DateTime? Value { get; }

        public static Type[] GetSubclasses()
        {
            return typeof(NamedDate).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NamedDate)) && !t.IsAbstract).ToArray();
        }
    }

    /// <summary>
    /// The date that is not set: a search for it matches the rows whose date is null.
    /// </summary>
    [Serializable]
    public class UndefinedDate : NamedDate
    {
        public override DateTime? Value { get { return null; } }
    }
}
