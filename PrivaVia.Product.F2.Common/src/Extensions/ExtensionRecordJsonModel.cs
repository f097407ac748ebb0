/*
 * Plain field and list container that ExtensionRecord builds in GetJsonModel and accepts in its
 * constructor, passing the lists by reference.
 */
using System.Collections.Generic;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionRecordJsonModel
{
    public List<ExtensionField> Fields { get; set; }

    public List<ExtensionList> Lists { get; set; }

    public ExtensionRecordJsonModel()
    {}

    public ExtensionRecordJsonModel(List<ExtensionField> fields, List<ExtensionList> lists)
    {
        Fields = fields;
        Lists = lists;
    }
}
