using PrivaVia.Cabinet.Server.Server.ForloebSchedule;
using PrivaVia.Cabinet.Server.Exceptions.CabinetException;
using PrivaVia.Communication.Common.MetaData;
using PrivaVia.F2;
using PrivaVia.F2.Common.ApprovalProcess.Doc.Global;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Cases;
using PrivaVia.Product.F2.Common.ApprovalProcess.Doc;
using PrivaVia.Product.F2.Common.ApprovalProcess.Doc.Global;
using PrivaVia.Product.F2.Common.ApprovalProcess.Workflow;
using PrivaVia.Product.F2.Common.ContactSystem;
using PrivaVia.Product.F2.Common.Doc;
using PrivaVia.Product.F2.Common.Interfaces;
using PrivaVia.Product.F2.Common.Journal;
using PrivaVia.Product.F2.Common.Queries;
using PrivaVia.Product.F2.Common.Search;
using PrivaVia.Product.F2.Common.Tags;
using PrivaVia.Authenticate.Common;
using PrivaVia.Cabinet.Server.Main;
using PrivaVia.Database;
using PrivaVia.PushService.Messages;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Business.Client;
using PrivaVia;
using PrivaVia.Product.F2.Common.ExceptionHandling;
using PrivaVia.Product.F2.Common.PushCommunication;
using PrivaVia.Product.F2.Common.SAF;
using PrivaVia.Product.F2.Messages;
using PrivaVia.Product.F2.Common.Exceptions;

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
