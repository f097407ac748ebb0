/*
 * Serializable list of GeoPosition values with constructors for an empty list, a copy of an
 * existing sequence, or a single position.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    [Serializable]
    public class GeoPositionList : List<GeoPosition>
    {
        public GeoPositionList() { }

        public GeoPositionList(IEnumerable<GeoPosition> initialCollection) : base(initialCollection) { }

        public GeoPositionList(GeoPosition initialPosition) : base(new GeoPosition[] { initialPosition }) { }
    }
}
