/*
 * Keeps one model object per HTTP request in HttpContext.Current.Items under modelForRecord; it
 * needs a current request.
 */
using Newtonsoft.Json;
using System.Web;
using System.Xml.Serialization;

namespace PrivaVia.F2.SelfService.Common
{
    public static class RecordUtility
    {
        public static object GetModelInsideRecord
        {
            get { return HttpContext.Current.Items["modelForRecord"]; }
            set { HttpContext.Current.Items["modelForRecord"] = value; }
        }
    }
}
