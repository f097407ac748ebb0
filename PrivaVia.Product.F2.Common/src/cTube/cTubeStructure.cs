/*
 * Holds a start-up element and the list of top-level structure elements; the list starts empty.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.cTube;

public class cTubeStructure
{
    public cTubeStructureElement StartUpFileStructure { get; set; }
        
    public List<cTubeStructureElement> cTubeFileStructure { get; set; }

    public cTubeStructure()
    {
        cTubeFileStructure = new List<cTubeStructureElement>();
    }
}
