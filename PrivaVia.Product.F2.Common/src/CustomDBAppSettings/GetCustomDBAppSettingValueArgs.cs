/*
 * Carries a raw database app-setting string and the type it should be read as.
 */
using System;

namespace PrivaVia.Product.F2.Common.CustomDBAppSettings;

public class GetCustomDBAppSettingValueArgs
{
    public Type CustomValueType { get; set; }

    public string DBAppSettingValue { get; set; }
}
