/*
 * Returns the field data stored under a correlation id, either as typed values or converted to
 * strings. When a party is given, the values pass through FieldMappingHelper.TransformFieldData
 * under the name "FieldData", together with the party's latest-updated condition as an extra
 * entity when that condition is not empty. Without a party, the handler's values are returned as
 * read. The parameterless constructor takes the current user from the container, and the other
 * constructor lets a caller supply one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.FieldMap;
using PrivaVia.Database.Generic;


namespace PrivaVia.Cabinet.Server.Server.FieldData
{
    public class FieldDataService
    {
        private FieldDataHandler FieldDataHandler;

        public FieldDataService() : this(
            ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {

        }

        public FieldDataService(EsdhUserInfo currentUser)
        {
            FieldDataHandler = new FieldDataHandler(currentUser);
        }

        public Dictionary<string, string> GetFromCorrelationIdAsStrings(string correlationId, EsdhParty party)
        {
            var fieldData = GetFromCorrelationId(correlationId, party);
            var stringConverted = new Dictionary<string, string>();

            foreach (var dataset in fieldData)
                stringConverted[dataset.Key] = FieldTypedValueToString(dataset.Value);

            return stringConverted;
        }

        public Dictionary<string, object> GetFromCorrelationId(string correlationId, EsdhParty party)
        {
            var ret = new Dictionary<string, object>();

            var res = FieldDataHandler.GetFromCorrelationId(correlationId);

            foreach (var s in res)
                ret.Add(s.Key, s.Value);

            if (party != null)
            {
                var latestUpdatedCondition = FieldMappingHelper.GetLatestUpdatedCondition(party);

                var extraEntities = new HashSet<string>();
                if (!string.IsNullOrEmpty(latestUpdatedCondition))
                    extraEntities.Add(latestUpdatedCondition);

                ret = FieldMappingHelper.TransformFieldData(ret, extraEntities, "FieldData");
            }

            return ret;
        }

        private string FieldTypedValueToString(object value)
        {
            // Dates use the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, with no fraction or offset.
            // Float, double and decimal use the invariant culture, so 1.5 becomes "1.5" whatever
            // the server culture is. Other values use ToString, and null stays null.
            if (value is DateTime time)
                return time.ToString("s");
            if (value is float floatVal)
                return floatVal.ToString(CultureInfo.InvariantCulture);
            if (value is double doubleVal)
                return doubleVal.ToString(CultureInfo.InvariantCulture);
            if (value is decimal decimalVal)
                return decimalVal.ToString(CultureInfo.InvariantCulture);
            return value?.ToString();
        }
    }
}
