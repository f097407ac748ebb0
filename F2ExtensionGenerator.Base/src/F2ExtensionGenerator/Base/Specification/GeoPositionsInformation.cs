namespace F2ExtensionGenerator.Base.Specification
{
    public class GeoPositionsInformation
    {
        public bool Required { get; set; }
        public int InitialZoomLevel { get; set; }
        public int MarkerZoomLimit { get; set; }
        /// <summary>The page of the geo panel as a C# literal ("null" when there is none).</summary>
        public string PageNo { get; set; }
    }
}
