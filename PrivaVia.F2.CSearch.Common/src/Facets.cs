using System.Collections.Generic;
using System.Text;

namespace PrivaVia.F2.CSearch.Common
{
    /// <summary>
    /// Facets returned with a result set when the caller asked for them.
    /// </summary>
    public class AvailableFacetsDTO
    {
        /// <summary>
        /// The facets that are available for the current query.
        /// </summary>
        public IEnumerable<FacetDTO> Facets { get; set; }
    }

    /// <summary>
    /// One facet and the values that can be selected for it.
    /// </summary>
    public class FacetDTO
    {
        /// <summary>
        /// Unique id of this facet.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Title of this facet (i.e. for the framework).
        /// Shown to the user in the native language.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The values that are available for this facet.
        /// </summary>
        public IEnumerable<FacetValueDTO> Values { get; set; }
    }

    /// <summary>
    /// One selectable value of a facet with its hit count.
    /// </summary>
    public class FacetValueDTO
    {
        /// <summary>
        /// Unique id of this facet value. (Unique on facet level? i.e. not in combinations?)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Title of this facet value (i.e. "xxx" or something). Shown to the user.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// How many hits will be removed from the current result set if the filter is applied.
        /// </summary>
        public long Count { get; set; }
    }

    /// <summary>
    /// Used to select specific facet values
    /// </summary>
    public class SelectedFacetsDTO
    {
        /// <summary>
        /// The selected facets Id's paired with selected values to be included in search
        /// </summary>
        public IEnumerable<SelectedFacetDTO> SelectedFacets { get; set; }

        /// <summary>
        /// Parameterless constructor kept for serializers.
        /// </summary>
        public SelectedFacetsDTO() { }
        /// <summary>
        /// Throws if copyFrom.SelectedFacets is null, because the List constructor needs a source;
        /// the items themselves are not cloned.
        /// </summary>
        public SelectedFacetsDTO(SelectedFacetsDTO copyFrom)
        {
            SelectedFacets = new List<SelectedFacetDTO>(copyFrom.SelectedFacets);
        }
    }

    /// <summary>
    /// Used to select specific facet values
    /// </summary>
    public class SelectedFacetDTO
    {
        /// <summary>
        /// A unique id of the facet for which some facet values is selected
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The selected set of facet values to be included in search 
        /// </summary>
        public IEnumerable<string> SelectedFacetValues { get; set; }

        /// <summary>
        /// Parameterless constructor kept for serializers.
        /// </summary>
        public SelectedFacetDTO() { }
        /// <summary>
        /// Throws if SelectedFacetValues is null; the value strings are copied into a new list.
        /// </summary>
        public SelectedFacetDTO(SelectedFacetDTO copyFrom)
        {
            Id = copyFrom.Id;
            SelectedFacetValues = new List<string>(copyFrom.SelectedFacetValues);
        }

        /// <summary>
        /// Formats the selection as Id:(v1,v2); for example, id "status" with values a and b gives
        /// status:(a,b).
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Id).Append(":(").Append(string.Join(",", SelectedFacetValues)).Append(")");
            return sb.ToString();
        }

    }
}
