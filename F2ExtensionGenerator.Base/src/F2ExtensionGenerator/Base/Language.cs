/*
 * Immutable pair of a language key and its display title, both set only by the constructor.
 */
using System;

namespace F2ExtensionGenerator.Base
{
    public class Language
    {
        public String Key { get; private set; }
        public String Title { get; private set; }

        public Language(String key, String title)
        {
            Key = key;
            Title = title;
        }
    }
}
