/*
 * Declares a void expression-check callback, so any findings can only come back through the passed
 * lists.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

using System.Collections.Generic;

public delegate void CheckExpressionDelegate(string name, bool isVariant, string type, string element, List<string> recordScopes, List<string> errors);
