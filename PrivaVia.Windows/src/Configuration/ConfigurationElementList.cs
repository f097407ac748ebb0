using System.Collections.Generic;
using System.Configuration;

namespace PrivaVia.Windows.Configuration
{
    /// <summary>
    /// A configuration element collection typed by its element class: subclasses create and key
    /// elements of that class, and the collection enumerates them as such.
    /// </summary>
    public abstract class ConfigurationElementList<T> : ConfigurationElementListBase, IEnumerable<T> where T : ConfigurationElement
    {
        protected new abstract T CreateNewElement();

        protected abstract object GetElementKey(T element);

        protected sealed override ConfigurationElement CreateElement() => CreateNewElement();

        protected sealed override object GetElementKey(ConfigurationElement element) => GetElementKey((T)element);

        public new IEnumerator<T> GetEnumerator()
        {
            var e = base.GetEnumerator();
            while (e.MoveNext())
                yield return (T)e.Current;
        }
    }

    /// <summary>
    /// Hands ConfigurationElementCollection's element creation on to ConfigurationElementList,
    /// whose own CreateNewElement returns the element class.
    /// </summary>
    public abstract class ConfigurationElementListBase : ConfigurationElementCollection
    {
        protected abstract ConfigurationElement CreateElement();

        protected override ConfigurationElement CreateNewElement() => CreateElement();
    }
}
