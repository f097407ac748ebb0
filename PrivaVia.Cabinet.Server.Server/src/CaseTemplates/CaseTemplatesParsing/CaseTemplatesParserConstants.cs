using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Database;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing
{
  /// <summary>
  /// Handle parsing of Template mapping configuration
  /// </summary>
  public static class CaseTemplatesParserConstants
  {
    /// <summary>
    /// XSD namespace
    /// </summary>
    public const string MappingSchemaNamespace = @"http://privavia.com/F2Service/CaseTemplates/schema/2018/02/22";
  }
}
