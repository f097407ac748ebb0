/*
 * Collects the images, styles and numbering definitions that phrases depend on, each keyed by id
 * with case-insensitive comparison under the current culture. The Add methods keep the first value
 * stored for an id and silently ignore later ones. Add(other) merges another set through those
 * same methods, so the first-value rule also holds across merges. A null argument or a null
 * dictionary on the other set is skipped.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseDependencies
    {
        public Dictionary<string, ImagePart> Images { get; private set; }
        public Dictionary<string, Style> Styles { get; private set; }
        public Dictionary<string, Numbering> Numberings { get; private set; }

        public PhraseDependencies()
        {
            // Under this comparer, "rId5" and "RID5" are the same key, so only one image part is
            // kept for them.
            this.Images = new Dictionary<string, ImagePart>(StringComparer.CurrentCultureIgnoreCase);
            this.Styles = new Dictionary<string, Style>(StringComparer.CurrentCultureIgnoreCase);
            this.Numberings = new Dictionary<string, Numbering>(StringComparer.CurrentCultureIgnoreCase);
        }
   
        public void AddImage(string id, ImagePart image)
        {
            // An existing entry is never overwritten: AddImage("rId1", a) followed by
            // AddImage("rId1", b) leaves a.
            if (!this.Images.ContainsKey(id))
                this.Images[id] = image;
        }

        public void AddStyle(string id, Style style)
        {
            if (!this.Styles.ContainsKey(id))
                this.Styles[id] = style;
        }

        public void AddNumbering(string id, Numbering numbering)
        {
            if (!this.Numberings.ContainsKey(id))
                this.Numberings[id] = numbering;
        }

        /// <summary>
        /// Entries already present here win over the other set's entries with the same id.
        /// </summary>
        public void Add(PhraseDependencies other)
        {
            if (other != null)
            {
                if (other.Images != null)
                {
                    foreach (var pair in other.Images)
                        this.AddImage(pair.Key, pair.Value);
                }

                if (other.Styles != null)
                {
                    foreach (var pair in other.Styles)
                        this.AddStyle(pair.Key, pair.Value);
                }

                if (other.Numberings != null)
                {
                    foreach (var pair in other.Numberings)
                        this.AddNumbering(pair.Key, pair.Value);
                }
            }
        }
    }

}
