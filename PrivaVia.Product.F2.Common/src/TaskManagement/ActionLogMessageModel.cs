/*
 * Settable model of a log message: a format string, a context and a list of string values.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class ActionLogMessageModel
{

    public string Format { get; set; }

    public string Context { get; set; }

    public List<string> Values { get; set; }

    public ActionLogMessageModel()
    {
    }
}
