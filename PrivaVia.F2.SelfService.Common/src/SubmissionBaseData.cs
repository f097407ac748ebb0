/*
 * Serializable base data of a submission holding its positions; the constructor sets an empty
 * list, so Positions starts non-null.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.F2.SelfService.Common.Validation;
using System;

namespace PrivaVia.F2.SelfService.Common
{
    [Serializable]
    public class SubmissionBaseData
    {
        [System.ComponentModel.DisplayName("Placering")]
        public GeoPositionList Positions { get; set; }

        public SubmissionBaseData()
        {
            Positions = new GeoPositionList();
        }
    }
}
