/*
 * Callback that receives the setting key, its raw value and the parse exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public delegate void AppSettingParseFailedHandler(string appSettingKey, string value, Exception parseException);
}
